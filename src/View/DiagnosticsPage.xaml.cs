/*
 * Shows the diagnostics page, bound to the view model its constructor receives.
 */
using TalviBex.Viewmodel;

namespace TalviBex.View;

public partial class DiagnosticsPage : ContentPage
{

    public DiagnosticsPage(DiagnosticsViewModel diagnosticsViewModel)
    {
        InitializeComponent();
        // Bindings in the page's XAML resolve against this view model.
        BindingContext = diagnosticsViewModel;
    }
}
