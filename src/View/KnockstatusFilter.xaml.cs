/*
 * Page that gives the injected filter view model its navigation, binds to it, and passes load and
 * appearing events on to it.
 */
using TalviBex.CustomControls;
using TalviBex.Viewmodel;

namespace TalviBex.View;

public partial class KnockstatusFilter : ContentPage
{
    
    public KnockstatusFilter(KnockstatusFilterViewModel knockstatusFilterViewModel)
    {
        InitializeComponent();
        // The view model gets this page's navigation before it becomes the binding context.
        knockstatusFilterViewModel.Navigation= this.Navigation;
        BindingContext= knockstatusFilterViewModel;
    }

    private void KnockStatusFilter_Loaded(object sender, EventArgs e)
    {
        (BindingContext as KnockstatusFilterViewModel).PrefillSelectedItems();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        (BindingContext as KnockstatusFilterViewModel).OnAppearing();
    }
}
