using System;
using System.Threading.Tasks;
using ObbeVan.Services;
using SQLite;
using Xamarin.Forms;

namespace ObbeVan.Models
{
    /// <summary>
    /// One connection for the whole app, taken from the platform's ISQLite on first use, with the
    /// tables of the downloaded data created then.
    /// </summary>
    public abstract class BaseDatabase
    {
        private static readonly Lazy<Task<SQLiteAsyncConnection>> Connection = new Lazy<Task<SQLiteAsyncConnection>>(async () =>
        {
            var connection = DependencyService.Get<ISQLite>().GetConnection();
            await connection.CreateTablesAsync<Changer, Currency, Rate>();
            return connection;
        });

        protected static Task<SQLiteAsyncConnection> GetDatabaseConnectionAsync()
        {
            return Connection.Value;
        }
    }
}
