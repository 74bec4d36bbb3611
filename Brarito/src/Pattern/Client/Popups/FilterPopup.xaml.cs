/*
 * Lists the current client's categories, ordered by first letter and then by name length; check
 * toggles build a selection list, and Done reports it through CategoriesSelected before popping
 * the popup, while Cancel only pops it.
 */
using Brarito.Custom.Views;
using Brarito.Pattern.Client.Models;
using Brarito.Shared;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FilterPopup : CustomPopup
	{
		private string orientation;
		public delegate void SelectedCategoryDelegate(List<string> categories, string categoryString);
		public event SelectedCategoryDelegate CategoriesSelected;
		List<string> categories = new List<string>();
		public FilterPopup()
		{
			InitializeComponent();
			// Each name must be non-empty, since grouping reads its first character after Turkish
			// characters are removed.
			var items = DatabaseManager.CurrentClient.GetCategoryList()
				.GroupBy(item => ExtensionManager.RemoveTurkishChars(item.CategoryName)[0])
				.OrderBy(group => group.Key)
				.SelectMany(group => group.OrderBy(item => item.CategoryName.Length)).ToList();
			collection.ItemsSource = items;
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			bool isPortrait = NativeManager.IsPortrait;
			// Orientation is cached as "True" or "False"; it starts null, so the first size pass
			// always sets the height.
			if (orientation != (isPortrait + string.Empty))
			{
				orientation = isPortrait + string.Empty;
				// In landscape, -1 leaves the height to layout.
				Content.HeightRequest = NativeManager.IsPortrait ? 400 : -1;
			}
		}

		protected override bool OnBackgroundClicked()
		{
			return false;
		}

		void CheckBoxCheckChanged(object dataValue, bool isChecked)
		{
			if (isChecked) categories.Add((string)dataValue);
			else categories.Remove((string)dataValue);
		}

		void Cancel_ClickTapped(object Data)
		{
			NavigationManager.PopupNavigateBack(this);
		}

		void Done_ClickTapped(object Data)
		{
			// Blocks repeated taps; IsBusy is not reset here.
			if (IsBusy) return;
			IsBusy = true;
			// With nothing checked no event fires, and the trailing-separator trim is skipped.
			if(categories.Count > 0)
			{
				string categoryText = string.Empty;
				// For example, A and B build "A, B, ", and trimming the last two characters gives
				// "A, B".
				categories.ForEach(t => { categoryText += string.Format("{0}, ", t); });
				CategoriesSelected?.Invoke(categories, categoryText.Remove(categoryText.Length - 2));
			}
			NavigationManager.PopupNavigateBack(this);
		}
	}
}
