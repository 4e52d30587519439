/*
 * Page whose binding context is the MarketingViewModel passed to its constructor.
 */
using TalviBex.Viewmodel;

namespace TalviBex.View;

public partial class MarketingPage : ContentPage
{
    public MarketingPage(MarketingViewModel marketingViewModel)
    {
        InitializeComponent();
        BindingContext = marketingViewModel;
    }
}
