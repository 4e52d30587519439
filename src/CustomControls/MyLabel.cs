using TalviBex.Utils;

namespace TalviBex.CustomControls;

/// <summary>
///     Class to customize Loabels for inputs that depend on FORM TITLES
/// </summary>
public class MyLabel : Label
{
    public MyLabel()
    {
        FontAttributes = FontAttributes.Bold;

        // Mobile devices get 18-point text; all others get 20.
        if (DeviceHelper.IsMobile)
            FontSize = 18;
        else
            FontSize = 20;
    }
}
