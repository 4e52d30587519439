// Stand-in for Syncfusion.Maui.Popup's SfPopup: while open, its Content holds the views made from its header, content and
// footer templates (BindingContext inherited from the popup), and it is listed in OpenPopups, where the phone finds it.
using Microsoft.Maui.Controls;

namespace Syncfusion.Maui.Popup;

public enum PopupAutoSizeMode { Height, Width, Both, None }

public class SfPopup : ContentView
{
    public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopup), false, BindingMode.TwoWay, propertyChanged: OnIsOpenChanged);
    public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(SfPopup));
    public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(SfPopup));
    public static readonly BindableProperty FooterTemplateProperty = BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(SfPopup));
    public static readonly BindableProperty ShowHeaderProperty = BindableProperty.Create(nameof(ShowHeader), typeof(bool), typeof(SfPopup), true);
    public static readonly BindableProperty ShowFooterProperty = BindableProperty.Create(nameof(ShowFooter), typeof(bool), typeof(SfPopup), false);
    public static readonly BindableProperty ShowCloseButtonProperty = BindableProperty.Create(nameof(ShowCloseButton), typeof(bool), typeof(SfPopup), false);
    public static readonly BindableProperty AutoSizeModeProperty = BindableProperty.Create(nameof(AutoSizeMode), typeof(PopupAutoSizeMode), typeof(SfPopup), PopupAutoSizeMode.None);
    public static readonly BindableProperty IsFullScreenProperty = BindableProperty.Create(nameof(IsFullScreen), typeof(bool), typeof(SfPopup), false);

    static readonly List<SfPopup> openPopups = new();

    /// <summary>The popups now open, the last opened last.</summary>
    public static IReadOnlyList<SfPopup> OpenPopups => openPopups;

    public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
    public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
    public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }
    public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
    public bool ShowHeader { get => (bool)GetValue(ShowHeaderProperty); set => SetValue(ShowHeaderProperty, value); }
    public bool ShowFooter { get => (bool)GetValue(ShowFooterProperty); set => SetValue(ShowFooterProperty, value); }
    public bool ShowCloseButton { get => (bool)GetValue(ShowCloseButtonProperty); set => SetValue(ShowCloseButtonProperty, value); }
    public PopupAutoSizeMode AutoSizeMode { get => (PopupAutoSizeMode)GetValue(AutoSizeModeProperty); set => SetValue(AutoSizeModeProperty, value); }
    public bool IsFullScreen { get => (bool)GetValue(IsFullScreenProperty); set => SetValue(IsFullScreenProperty, value); }

    public void Show(bool isFullScreen = false)
    {
        IsFullScreen = isFullScreen;
        IsOpen = true;
    }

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
