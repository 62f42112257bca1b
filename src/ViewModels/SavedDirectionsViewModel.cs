/*
 * Backs the saved-directions page. It loads the stored list of currency directions, lets the user
 * add the current from/to pair at the top or delete entries, and keeps three visibility flags in
 * step. Every change to the list goes through one CollectionChanged handler. That handler rewrites
 * the whole list to storage and recomputes the flags, so the list, the stored JSON and the flags
 * stay in agreement.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ObbeVan.Models;
using ObbeVan.Services;
using Xamarin.Forms;
using ObbeVan.Resx;

namespace ObbeVan.ViewModels
{
    public class SavedDirectionsViewModel : BaseViewModel
    {
        /// <summary>
        /// The pair this page was opened with; both the add command and the visibility flag compare
        /// against it by value.
        /// </summary>
        private readonly Direction _direction;

        private bool _isSavedDirectionsExists;
        private bool _isSavedDirectionsMissing;
        private bool _isSaveNewDirectionVisible;
        private ICommand _deleteDirection;
        private ICommand _addDirection;

        public ObservableCollection<Direction> SavedDirectionsList { get; set; }
        public Action<Currency, Currency> SetCurrencies { get; set; }

        public bool IsSavedDirectionsExists
        {
            get => _isSavedDirectionsExists;
            set
            {
                if (value == _isSavedDirectionsExists) return;
                _isSavedDirectionsExists = value;
                OnPropertyChanged();
            }
        }
        public bool IsSavedDirectionsMissing
        {
            get => _isSavedDirectionsMissing;
            set
            {
                if (value == _isSavedDirectionsMissing) return;
                _isSavedDirectionsMissing = value;
                OnPropertyChanged();
            }
        }
        public bool IsSaveNewDirectionVisible
        {
            get => _isSaveNewDirectionVisible;
            set
            {
                if (value == _isSaveNewDirectionVisible) return;
                _isSaveNewDirectionVisible = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Joins the localized SaveCurr text, ": " and the pair's arrow text. It raises no change
        /// notification, and _direction is readonly.
        /// </summary>
        public string DirectionTextToString => AppResources.SaveCurr + ": " + _direction.DirectionToString;

        
        public SavedDirectionsViewModel(Currency fromCurrency, Currency toCurrency, Action<Currency, Currency> setCurrencies)
        {
            _direction = new Direction(fromCurrency, toCurrency);
            SetCurrencies = setCurrencies;
            Title = AppResources.SavedDirections;
            // Falls back to an empty list when storage holds nothing or unreadable JSON, so the
            // list is not null when the constructor ends.
            SavedDirectionsList = SavingAppProperties.GetSavedDirections() ?? new ObservableCollection<Direction>();
            SavedDirectionsList.CollectionChanged += SavedDirectionsListOnCollectionChanged;
            // Called once by hand to set the flags for the loaded list. The event arguments are
            // never read, so null is passed. This call also writes the loaded list straight back
            // to storage.
            SavedDirectionsListOnCollectionChanged(SavedDirectionsList, null);
        }

        private void SavedDirectionsListOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // sender is the list itself. If it were not an ObservableCollection<Direction>,
            // nothing would be saved and the flags would show the missing state.
            var collection = sender as ObservableCollection<Direction>;
            if (collection != null)
                SavingAppProperties.SetSavedDirectionsAsync(collection);

            // Exists and Missing are always opposite; for example, a list of two entries gives
            // true and false.
            IsSavedDirectionsExists = collection != null && collection.Any();
            IsSavedDirectionsMissing = collection == null || !collection.Any();
            // Contains uses Direction's value equality, so this turns false when an equal pair is
            // already saved, even one read back from JSON.
            IsSaveNewDirectionVisible = collection != null && !collection.Contains(_direction);
        }

        /// <summary>
        /// Created once on first read and then cached. The command parameter arrives as the
        /// Direction to remove, and the removal triggers the save through the handler.
        /// </summary>
        public ICommand DeleteDirection => _deleteDirection ?? (_deleteDirection = new Command<Direction>((Direction d) =>
        {
            if (SavedDirectionsList.Contains(d))
                SavedDirectionsList.Remove(d);
        }));

        /// <summary>
        /// Insert at index 0 puts the newest pair first, and the Contains check keeps the pair from
        /// being stored twice.
        /// </summary>
        public ICommand AddDirection => _addDirection ?? (_addDirection = new Command(() =>
        {
            if (!SavedDirectionsList.Contains(_direction))
                SavedDirectionsList.Insert(0, _direction);
        }));
    }
}
