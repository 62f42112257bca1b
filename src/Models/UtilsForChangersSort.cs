/*
 * Defines the sort columns of the changers list and tracks which one is active, and in which
 * direction. Three static instances are created when the type loads, and each one registers itself
 * in SortsList through its constructor. Setting CurrentSorting first clears the sort state on
 * every registered instance. It then calls SetSort on the one chosen column, true for increasing
 * and false for decreasing, and only after that stores the new value.
 */
using System;
using System.Collections.Generic;
using ObbeVan.Resx;

using Xamarin.Forms.Internals;

namespace ObbeVan.Models
{
    public sealed class UtilsForChangersSort : UtilsForSortBase
    {
        public static UtilsForChangersSort.SortBy CurrentSorting
        {
            get => _currentSorting;
            set {
                SetSortType(value);
                _currentSorting = value;
            }
        }

        /// <summary>
        /// For example, SortBy.BlDec clears all three columns, then calls BL.SetSort(false). None,
        /// or any value outside the enum, leaves every column cleared.
        /// </summary>
        private static void SetSortType(UtilsForChangersSort.SortBy sortBy) {
            SortsList.ForEach((UtilsForChangersSort x) => x.RemoveSortType());
            switch (sortBy) {
                case SortBy.None:
                    default:
                return;

                case SortBy.ChangerInc:
                    CHANGER.SetSort(true);
                return;

                case SortBy.ChangerDec:
                    CHANGER.SetSort(false);
                return;

                case SortBy.BlInc:
                    BL.SetSort(true);
                return;

                case SortBy.BlDec:
                    BL.SetSort(false);
                return;

                case SortBy.ReservesInc:
                    RESERVES.SetSort(true);
                return;

                case SortBy.ReservesDec:
                    RESERVES.SetSort(false);
                return;
            }
        }

        public UtilsForChangersSort(string name, string nameInc, string nameDec)
            : base(name, nameInc, nameDec) {
            
            // A duplicate, by the equality UtilsForSortBase defines, is not added again; only a
            // console message results.
            bool isAdded = SortsList.Add(this);

            if (!isAdded)
                System.Console.WriteLine(name + " already exists, data will be written in same table!");
        }

        public enum SortBy
        {
            None,
            ChangerInc,
            ChangerDec,
            BlInc,
            BlDec,
            ReservesInc,
            ReservesDec,
        }

        /// <summary>
        /// Declared above the instances below because static initializers run in textual order;
        /// placed after them, it would still be null when their constructors add to it.
        /// </summary>
        public static HashSet<UtilsForChangersSort> SortsList = new HashSet<UtilsForChangersSort>();
        private static UtilsForChangersSort.SortBy _currentSorting = SortBy.None;
        public static readonly UtilsForChangersSort CHANGER = new UtilsForChangersSort(AppResources.Changer, $"{AppResources.Changer} \u25B2", $"{AppResources.Changer} \u25BC");
        public static readonly UtilsForChangersSort BL = new UtilsForChangersSort("BL", "BL \u25B2", "BL \u25BC");
        public static readonly UtilsForChangersSort RESERVES = new UtilsForChangersSort(AppResources.Reserves, $"{AppResources.Reserves} \u25B2", $"{AppResources.Reserves} \u25BC");
    }
}
