/*
 * Shows the summary view, bound to the supplied view model, which also receives this view's
 * Navigation.
 */
namespace TalviBex.View.QuestionViews;

public partial class SummaryView : ContentView
{
	public SummaryView(Viewmodel.SummaryViewModel summaryViewModel)
	{
		InitializeComponent();

		BindingContext = summaryViewModel;

		summaryViewModel.Navigation = Navigation;
	}
}
