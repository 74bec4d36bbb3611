/*
 * Groups layout entries under a name with a visibility flag for binding. Each setter goes through
 * SetProperty, which raises PropertyChanged only when the new value differs from the stored one.
 */
using MvvmHelpers;
using System.Collections.ObjectModel;

namespace Brarito.Pattern.Client.Models.MainList
{
    public class LayoutGroup : BaseViewModel
    {
        private bool isVisible;
        private string groupName;
        private ObservableCollection<LayoutCombine> items;

        public string GroupName
        {
            get => groupName;
            set => SetProperty(ref groupName, value);
        }
        public bool IsVisible
        {
            get => isVisible;
            set => SetProperty(ref isVisible, value);
        }
        /// <summary>
        /// Replacing the whole collection notifies here; adding or removing items raises the
        /// collection's own events instead.
        /// </summary>
        public ObservableCollection<LayoutCombine> Items
        {
            get => items;
            set => SetProperty(ref items, value);
        }

        public LayoutGroup()
        {

        }

        public LayoutGroup(string groupName, bool isVisible, ObservableCollection<LayoutCombine> items)
        {
            GroupName = groupName;
            IsVisible = isVisible;
            Items = items;
        }
    }
}
