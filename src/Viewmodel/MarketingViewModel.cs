/*
 * Exposes the global petition's marketing image URLs as a bindable list, loaded once when the view
 * model is constructed.
 */
using System.Collections.Generic;
using TalviBex.View;

namespace TalviBex.Viewmodel;

public class MarketingViewModel : CoreViewModel
{
    private List<string> _imageUrls = new List<string>();

    public MarketingViewModel()
    {
        ImageUrls = GlobalPetition.GetMarketingMaterialUrls();
    }

    public List<string> ImageUrls
    {
        get => _imageUrls;
        set => SetProperty(ref _imageUrls, value);
    }
}
