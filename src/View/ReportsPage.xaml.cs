/*
 * Builds the reports page and binds its XAML to the supplied view model.
 */
using TalviBex.Viewmodel;

namespace TalviBex.View;

public partial class ReportsPage : ContentPage
{
	public ReportsPage(ReportsViewModel reportsViewModel)
	{
		InitializeComponent();

        // Bindings declared in the page's XAML resolve against this view model.
        BindingContext = reportsViewModel;
    }
}
