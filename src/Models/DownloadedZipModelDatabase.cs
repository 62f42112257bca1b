/*
 * Loads the Changers, Currencies and Rates tables from downloaded data, checks that they exist and
 * hold rows, reads them for display and clears them. Every method gets the shared connection from
 * GetDatabaseConnectionAsync and uses it with no state of its own. ClearDownloadedDataAsync runs
 * IsTablesExistAndNotEmpty first and deletes rows only when that check passes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObbeVan.Resx;
using SQLite;
using Xamarin.Forms;

namespace ObbeVan.Models
{
    /// <summary>
    /// Дейтсвия для таблиц которые загружаются из Zip. Методы основанны на таблицах из Zip. 
    /// </summary>
    public abstract class DownloadedZipModelDatabase : BaseDatabase
    {
        /// <summary>
        /// Заливка данных из Zip файла в таблицы.
        /// Очистка таблиц если были ошибки ограничений на ключи.
        /// </summary>
        /// <returns>Без значения.</returns>
        public static async Task InsertAllDownloadedData<T>(List<T> downloadedData)
        {
            var connection = await GetDatabaseConnectionAsync();
            try
            {
               // The whole list goes in as one bulk insert into the table mapped to T.
               await connection.InsertAllAsync(downloadedData);
            }
            catch (SQLiteException)
            {
                // On any SQLiteException, such as a key constraint clash with rows already there,
                // every row of T's table is deleted and the insert is tried once more; a second
                // failure is not caught and reaches the caller.
                await connection.DeleteAllAsync<T>();
                await connection.InsertAllAsync(downloadedData);
            }
        }

        /// <summary>
        /// Проверка наличия таблиц.
        /// </summary>
        /// <returns>Состояние - true если существует таблица и false если нет.</returns>
        public static Task<bool> IsTablesExistAndNotEmpty()
        {
            // The queries are blocked on with .Result inside Task.Run, so a failing query, for
            // example on a missing table, surfaces as an AggregateException, which the catch below
            // turns into a false result.
            return Task.Run(async () =>
            {
                var connection = await GetDatabaseConnectionAsync();
                var countOfChangers = 0;
                var countOfCurrencies = 0;
                var countOfRates = 0;
                var isTablesAreNull = false;
                try
                {
                    countOfChangers = connection
                                            .ExecuteScalarAsync<int>("SELECT COUNT(*) FROM Changers")
                                            .Result;
                    countOfCurrencies = connection
                                            .ExecuteScalarAsync<int>("SELECT COUNT(*) FROM Currencies")
                                            .Result;
                    countOfRates = connection
                                    .ExecuteScalarAsync<int>("SELECT COUNT(*) FROM Rates")
                                    .Result;
                }
                catch (AggregateException)
                {
                    isTablesAreNull = true;
                }

                // True only when all three counts succeeded and each is positive; counts of 5, 3
                // and 0 give false.
                return !isTablesAreNull &&
                        countOfCurrencies > 0 &&
                        countOfChangers > 0 &&
                        countOfRates > 0;
            });
        }

        /// <summary>
        /// Получить все данные обменников.
        /// </summary>
        /// <returns>Список из обменников.</returns>
        public static async Task<List<ChangerForDisplaying>> GetAllDownloadedChangersForDisplayingAsync()
        {
            var connection = await GetDatabaseConnectionAsync();
            // The implicit join drops changers that have no Rates rows. DISTINCT merges identical
            // rows only, so a changer whose rates carry different feedback counts comes back once
            // per distinct pair of counts.
            return await connection
                            .QueryAsync<ChangerForDisplaying>(
                                $@"SELECT DISTINCT Changers.Id, Changers.Name, Changers.Bl, Changers.Reserves, Rates.FeedbackPositive, Rates.FeedbackNegative 
                FROM Changers, Rates 
                WHERE Changers.Id = Rates.ChangerId");
        }

        /// <summary>
        /// Получить все данные валюты.
        /// </summary>
        /// <returns>Список из валюты.</returns>
        public static async Task<List<Currency>> GetAllCurrenciesAsync()
        {

            var connection = await GetDatabaseConnectionAsync();
            // Only Id and Name are selected, so any other Currency properties keep their default
            // values.
            return await connection
                            .QueryAsync<Currency>(
                                @"SELECT
                        Currencies.Id, 
                        Currencies.Name 
                FROM 
                        Currencies");
        }

        /// <summary>
        /// Получить все данные направлений обмена.
        /// </summary>
        /// <returns>Список из направлений обмена.</returns>
        public static async Task<List<RatesForDisplaying>> GetRatesOfDirectionForDisplayingAsync(int fromCy, int toCy)
        {
            var connection = await GetDatabaseConnectionAsync();
            // The ? placeholders bind in order: fromCy to CurrencyGiveId and toCy to
            // CurrencyReceiveId. Changers.Name is aliased to ChangerName so that it maps onto
            // RatesForDisplaying.
            return await connection
                        .QueryAsync<RatesForDisplaying>(
                            @"SELECT 
                        Rates.ChangerId, 
                        Changers.Name as `ChangerName`, 
                        Rates.FeedbackPositive, 
                        Rates.FeedbackNegative, 
                        Rates.CurrencyReceiveValue, 
                        Rates.CurrencyGiveValue, 
                        Rates.Reserve 
                FROM 
                        Changers, 
                        Rates
                WHERE 
                        (Changers.Id = Rates.ChangerId) AND 
                        (Rates.CurrencyGiveId = ?) AND 
                        (Rates.CurrencyReceiveId = ?)",
                            fromCy,
                            toCy
                        );
        }

        /// <summary>
        /// Очистить таблицы.
        /// </summary>
        /// <returns>Без значения.</returns>
        public static async Task ClearDownloadedDataAsync()
        {
            // Nothing is deleted if any of the three tables is missing or empty, so rows in the
            // other two are left in place in that case.
            var isTablesExist = await IsTablesExistAndNotEmpty();
            if (!isTablesExist)
            {
                return;
            }

            var connection = await GetDatabaseConnectionAsync();
            // Each table is cleared by its own statement, in this order.
            await connection.ExecuteAsync("DELETE FROM Changers");
            await connection.ExecuteAsync("DELETE FROM Currencies");
            await connection.ExecuteAsync("DELETE FROM Rates");
        }
    }
}
