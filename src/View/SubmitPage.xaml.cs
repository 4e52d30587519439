using TalviBex.Viewmodel;

namespace TalviBex.View;

public partial class SubmitPage : ContentPage
{
    public SubmitPage(SubmitViewModel submitViewModel)
    {
        InitializeComponent();
        // The view model unwinds this page's stack once the survey is sent.
        submitViewModel.Navigation = Navigation;
        BindingContext = submitViewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        (BindingContext as SubmitViewModel).onAppearing();
    }
}
