/*
 * Code-behind for a compiled XAML resource dictionary, filled with its entries when constructed.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace TalviBex.Maui.Resources;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class FontAwesomeCodepoints : ResourceDictionary
{
    public FontAwesomeCodepoints()
    {
        // Loads the entries declared in the paired XAML; without it the dictionary stays empty.
        InitializeComponent();
    }
}
