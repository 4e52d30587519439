namespace TalviBex.Controls;

/// <summary>
/// Font Awesome glyphs (font alias "FAIcons"), the same code points as Resources/FontAwesomeCodepoints.xaml.
/// </summary>
public static class FAIcons
{
    public const string ChevronUp = "\uf077";
    public const string ChevronDown = "\uf078";
}
