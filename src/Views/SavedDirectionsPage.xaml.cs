using System;
using ObbeVan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObbeVan.Views
{
	/// <summary>
	/// Страница с сохраненными направлениями обмена
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SavedDirectionsPage : ContentPage
	{
		/// <summary>
		/// Модель представления
		/// </summary>
		private SavedDirectionsViewModel _viewModel;

		
		/// <summary>
		/// Конструктор
		/// </summary>
		public SavedDirectionsPage(SavedDirectionsViewModel viewModel)
		{
			InitializeComponent();
			// The view model is kept in a field as well as set as the binding context, because the
			// tap handler calls SetCurrencies on it directly.
			BindingContext = _viewModel = viewModel;
			//Установка связанных свойств
			SavedDirectionsListView.SetBinding(ListView.ItemsSourceProperty, @"SavedDirectionsList");
		}

		/// <summary>
		/// Выбор сохраненного направления обмена
		/// </summary>
		private void SavedDirectionsList_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			// A tap without an item does nothing and leaves the page open.
			if (e.Item is null) return;

			Navigation.PopModalAsync();

			// Any item that is not a Direction still closes the page but leaves the currencies
			// unchanged.
			if (e.Item is Models.Direction direction)
			{
				_viewModel.SetCurrencies(direction.From, direction.To);
			}

			//Снятие выбора
			((ListView) sender).SelectedItem = null;
		}

		/// <summary>
		/// Кнопка закрытия
		/// </summary>
		private void CloseButton_OnClicked(object sender, EventArgs e)
		{
			Navigation.PopModalAsync();
		}
	}
}
