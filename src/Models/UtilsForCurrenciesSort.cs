/*
 * Holds the sort columns of the currencies list (changers, rate and reserve) and records which of
 * them is active. Each static instance adds itself to this class's own SortsList when it is
 * constructed. That set is separate from the changers list, even where the display names match.
 * Assigning CurrentSorting resets every registered column and then marks one as increasing or
 * decreasing through SetSort, before the choice is recorded.
 */
using System;
using System.Collections.Generic;
using ObbeVan.Resx;

using Xamarin.Forms.Internals;

namespace ObbeVan.Models
{
    public sealed class UtilsForCurrenciesSort : UtilsForSortBase
    {
        public static UtilsForCurrenciesSort.SortBy CurrentSorting
        {
            get => _currentSorting;
            set {
                SetSortType(value);
                _currentSorting = value;
            }
        }

        /// <summary>
        /// For example, ReserveInc resets all three columns and calls RESERVE.SetSort(true). None,
        /// or a number not in the enum, ends with no column marked.
        /// </summary>
        private static void SetSortType(UtilsForCurrenciesSort.SortBy sortBy) {
            SortsList.ForEach((UtilsForCurrenciesSort x) => x.RemoveSortType());
            switch (sortBy) {
                case SortBy.None:
                    default:
                return;

                case SortBy.ChangersInc:
                    CHANGERS.SetSort(true);
                return;

                case SortBy.ChangersDec:
                    CHANGERS.SetSort(false);
                return;

                case SortBy.CurrencyInc:
                    CURRENCY.SetSort(true);
                return;

                case SortBy.CurrencyDec:
                    CURRENCY.SetSort(false);
                return;

                case SortBy.ReserveInc:
                    RESERVE.SetSort(true);
                return;

                case SortBy.ReserveDec:
                    RESERVE.SetSort(false);
                return;
            }
        }

        public UtilsForCurrenciesSort(string name, string nameInc, string nameDec)
            : base(name, nameInc, nameDec) {
            
            // HashSet.Add returns false when an equal instance is already registered; the new one
            // then stays out of SortsList and only a message is written.
            bool isAdded = SortsList.Add(this);

            if (!isAdded)
                System.Console.WriteLine(name + " already exists, data will be written in same table!");
        }

        public enum SortBy
        {
            None,
            ChangersInc,
            ChangersDec,
            CurrencyInc,
            CurrencyDec,
            ReserveInc,
            ReserveDec
        }

        /// <summary>
        /// Must stay above CHANGERS, CURRENCY and RESERVE, because static initializers run top to
        /// bottom and those constructors need this set to exist.
        /// </summary>
        public static HashSet<UtilsForCurrenciesSort> SortsList = new HashSet<UtilsForCurrenciesSort>();
        private static UtilsForCurrenciesSort.SortBy _currentSorting = SortBy.None;
        public static readonly UtilsForCurrenciesSort CHANGERS = new UtilsForCurrenciesSort(AppResources.Changer, $"{AppResources.Changer} \u25B2", $"{AppResources.Changer} \u25BC");
        public static readonly UtilsForCurrenciesSort CURRENCY = new UtilsForCurrenciesSort(AppResources.Rate, $"{AppResources.Rate} \u25B2", $"{AppResources.Rate} \u25BC");
        public static readonly UtilsForCurrenciesSort RESERVE = new UtilsForCurrenciesSort(AppResources.Reserve, $"{AppResources.Reserve} \u25B2", $"{AppResources.Reserve} \u25BC");
    }
}
