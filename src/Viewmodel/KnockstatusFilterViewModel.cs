/*
 * Backs a modal picker for knock-status filters on the walk list. It lists the global petition's
 * knock-status names and keeps a map from each name to its LocalId. PrefillSelectedItems turns the
 * filter's allowed ids back into names for the selection. On confirm, the selected names are
 * mapped to ids and passed to the shared WalklistFilterViewModel, and the modal is closed.
 */
using TalviBex.Model;
using TalviBex.Utils;
using TalviBex.View;
using TalviBex.View.QuestionViews;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using System.Windows.Input;

namespace TalviBex.Viewmodel
{
	public class KnockstatusFilterViewModel : CoreViewModel
	{
		private List<string> _knockstatuses = new();
		/// <summary>
		/// Maps each name to its LocalId. It stays null when GlobalPetition is null.
		/// </summary>
		private IDictionary<string, int> knockStatusesByName;

		private IList<object> _selectedKnocks = new List<object>();

		public INavigation Navigation;

		/// <summary>
		/// This filter object is owned by the caller. This class only reads AllowedKnocks from it
		/// and applies new ids to it.
		/// </summary>
		private readonly WalklistFilterViewModel filters;

		public KnockstatusFilterViewModel(WalklistFilterViewModel filters)
		{
			this.filters = filters;
			InitKnockFilter();
			SetFilterCommand = new Command(() => OnSetFilterButtonClicked());
			CancelCommand = new Command(() => OnCancelButtonClicked());

		}

		public void OnAppearing()
		{
			IsBusy = false;
		}

		private void InitKnockFilter()
		{
			if (GlobalPetition != null)
			{
				// ToDictionary throws if two knock statuses share a name, so names must be unique.
				knockStatusesByName = GlobalPetition.KnockStatuses.ToDictionary(x => x.Name, x => x.LocalId);
				Knockstatuses = GlobalPetition.KnockStatuses.Select(x => x.Name).ToList();
			}
		}

		public void PrefillSelectedItems()
		{
			// Allowed ids with no matching knock status are dropped. For example, ids [2, 9] with
			// statuses {1: Home, 2: NotHome} select only "NotHome".
			SelectedKnocks = filters.AllowedKnocks.Select(id => new { id, knock = GlobalPetition.KnockStatuses.Find(x => x.LocalId == id) })
				.Where(a => a.knock != null)
				.Select(a => (object)a.knock.Name)
				.ToList();
		}

		#region ICommand Methods
		private void OnSetFilterButtonClicked()
		{
			Logger.CaptureMessage("Set Filter button clicked. Total status selected : " + SelectedKnocks.Count, Microsoft.Extensions.Logging.LogLevel.Information);
			// Each selection must be a name from Knockstatuses. For example, selecting "NotHome"
			// with NotHome = 2 applies the id filter [2]. An unknown name would throw
			// KeyNotFoundException.
			filters.FilterByKnocks(SelectedKnocks.Cast<string>().Select(x => knockStatusesByName[x]));
			// Confirm closes the modal only if one is open, while Cancel pops without this check
			// and leaves the filters untouched.
			if (Navigation.ModalStack.Any())
			{
				Navigation.PopModalAsync();
			}
		}

		private void OnCancelButtonClicked()
		{
			Logger.CaptureMessage("Cancel button on Knock filter clicked", Microsoft.Extensions.Logging.LogLevel.Information);
			Navigation.PopModalAsync();
		}
		#endregion

		#region Properties Declaration
		public ICommand SetFilterCommand { get; }

		public ICommand CancelCommand { get; }
		#endregion

		#region Get Set Declaration
		public List<string> Knockstatuses
		{
			get { return _knockstatuses; }
			set { SetProperty(ref _knockstatuses, value); }
		}

		public IList<object> SelectedKnocks
		{
			get { return _selectedKnocks; }
			set { SetProperty(ref _selectedKnocks, value); }
		}
		#endregion
	}
}
