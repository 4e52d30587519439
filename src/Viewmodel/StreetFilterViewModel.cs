/*
 * Lets the user choose streets to filter the walklist by. Street names come from every stored
 * subject's address, sorted and de-duplicated, and PrefillSelectedItems preselects those the
 * shared filter already allows. Setting the filter passes the selection to that filter and closes
 * the modal, while cancel only closes it. Navigation must be set before either command runs.
 */
using TalviBex.Utils;
using Microsoft.Extensions.Logging;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TalviBex.Viewmodel
{
    public class StreetFilterViewModel : CoreViewModel
    {
        /// <summary>
        /// Shared filter state: AllowedStreets is read from it, and the new selection is written
        /// back through FilterByStreets.
        /// </summary>
        private readonly WalklistFilterViewModel filters;
        public INavigation Navigation;
        public ICommand SetStreetFilterCommand { get; }
        public ICommand CancelCommand { get; }

        ObservableCollection<string> _streetNames = new ObservableCollection<string>();
        public ObservableCollection<string> StreetNames
        {
            get => _streetNames;
            set => SetProperty(ref _streetNames, value);
        }

        /// <summary>
        /// Items are cast back to string when the filter is set, so every entry must be a string.
        /// </summary>
        IList<object> _selectedStreets = new List<object>();
        public IList<object> SelectedStreets
        {
            get => _selectedStreets;
            set => SetProperty(ref _selectedStreets, value);
        }

        bool _enable_set_filter = true;
        public bool EnableSetFilter
        {
            get => _enable_set_filter;
            set => SetProperty(ref _enable_set_filter, value);
        }

        public StreetFilterViewModel(WalklistFilterViewModel filters)
        {
            this.filters = filters;

            InitStreetFilter();

            SetStreetFilterCommand = new Command(() => OnSetStreetFilterButtonClicked());
            CancelCommand = new Command(() => OnCancelButtonClicked());

            EnableSetFilter = true;
        }
        private void InitStreetFilter()
        {
            // The street is the text after the first space, so "12 Oak St" gives "Oak St"; with no
            // space, IndexOf gives -1 and the whole address is kept.
            var streets = App.WalklistDatabase
                .GetAllSubjects()
                .Select(x => x.Address.Substring(x.Address.IndexOf(' ') + 1))
                .Distinct()
                .OrderBy(x => x)
                .ToArray();

            StreetNames = new ObservableCollection<string>(streets);
        }


        public void PrefillSelectedItems()
        {
            PrefillStreetFilter(StreetNames);
        }

        private void PrefillStreetFilter(IEnumerable<string> streets)
        {
            // Selects only streets that are both listed and already allowed; allowed streets
            // absent from every address are dropped.
            var selected = new HashSet<string>(streets);
            selected.IntersectWith(filters.AllowedStreets);
            SelectedStreets = new List<object>(selected);
        }


        private void OnSetStreetFilterButtonClicked()
        {
            EnableSetFilter = false;
            Logger.CaptureMessage("Set Street Filter button clicked. Total streets selected : " + SelectedStreets.Count.ToString(), LogLevel.Information);
            filters.FilterByStreets(SelectedStreets.Cast<string>());
            if (Navigation.ModalStack.Any())
            {
                Navigation.PopModalAsync();
            }
        }

        private void OnCancelButtonClicked()
        {
            Logger.CaptureMessage("Cancel button clicked on Street Filter", LogLevel.Information);
            Navigation.PopModalAsync();
        }
    }
}
