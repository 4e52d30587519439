using TalviBex.Viewmodel;

namespace TalviBex.View;

public partial class StreetFilter : ContentPage
{
    public StreetFilter(StreetFilterViewModel streetFilterViewModel)
    {
        InitializeComponent();
        // The view model closes this modal page through its stack.
        streetFilterViewModel.Navigation = Navigation;
        BindingContext = streetFilterViewModel;
    }

    /// <summary>
    /// Prefill waits for the list control's Loaded event, so earlier choices show as selected.
    /// </summary>
    private void StreetFilter_Loaded(object sender, EventArgs e)
    {
        (BindingContext as StreetFilterViewModel).PrefillSelectedItems();
    }
}
