// Stand-in for Syncfusion.Maui.Popup's SfPopup: while open, its Content holds the views made from its header, content and
// footer templates (BindingContext inherited from the popup), and it is listed in OpenPopups, where the phone finds it.
using Microsoft.Maui.Controls;

namespace Syncfusion.Maui.Popup;

public enum PopupAutoSizeMode { Both }

public class SfPopup : ContentView
{
    public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopup), false, BindingMode.TwoWay, propertyChanged: OnIsOpenChanged);

    static readonly List<SfPopup> openPopups = new();

    /// <summary>The popups now open, the last opened last.</summary>
    public static IReadOnlyList<SfPopup> OpenPopups => openPopups;

    public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
    public DataTemplate HeaderTemplate { get; set; }
    public DataTemplate ContentTemplate { get; set; }
    public DataTemplate FooterTemplate { get; set; }
    public bool ShowHeader { get; set; } = true;
    public bool ShowFooter { get; set; }
    public bool ShowCloseButton { get; set; }
    public PopupAutoSizeMode AutoSizeMode { get; set; }

    /// <summary>Opens the popup; the phone's screen has one size, so full screen changes nothing.</summary>
    public void Show(bool isFullScreen = false) => IsOpen = true;

    static void OnIsOpenChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var popup = (SfPopup)bindable;
        if (!(bool)newValue)
        {
            openPopups.Remove(popup);
            popup.Content = null;
            return;
        }
        var layout = new VerticalStackLayout();
        if (popup.ShowHeader && popup.HeaderTemplate != null)
            layout.Children.Add((View)popup.HeaderTemplate.CreateContent());
        if (popup.ContentTemplate != null)
            layout.Children.Add((View)popup.ContentTemplate.CreateContent());
        if (popup.ShowFooter && popup.FooterTemplate != null)
            layout.Children.Add((View)popup.FooterTemplate.CreateContent());
        popup.Content = layout;
        openPopups.Add(popup);
    }
}
