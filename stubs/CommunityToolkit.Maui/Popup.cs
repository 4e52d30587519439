// Stand-in for CommunityToolkit.Maui.Views.Popup and PopupExtensions: a popup shows while open.
// The phone has no popup window, so each open popup stays in Popup.OpenPopups until it closes;
// the device prints and drives the content of the open popups from that list.
namespace CommunityToolkit.Maui.Views;

public class Popup : ContentView
{
    /// <summary>The popups now open, oldest first.</summary>
    public static IReadOnlyList<Popup> OpenPopups => openPopups;

    static readonly List<Popup> openPopups = new();

    public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(Size), typeof(Popup), default(Size));
    public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(Popup), Colors.LightGray);
    public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty = BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

    readonly TaskCompletionSource<object> result = new();

    public Size Size
    {
        get => (Size)GetValue(SizeProperty);
        set => SetValue(SizeProperty, value);
    }

    public Color Color
    {
        get => (Color)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }

    public bool CanBeDismissedByTappingOutsideOfPopup
    {
        get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty);
        set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
    }

    /// <summary>Shows the popup over the page; completes with the value given to Close.</summary>
    internal Task<object> Open(Page parent)
    {
        Parent = parent;
        openPopups.Add(this);
        return result.Task;
    }

    public void Close(object result = null)
    {
        if (!openPopups.Remove(this))
            return;
        this.result.TrySetResult(result);
    }

    /// <summary>A tap outside the popup: closes it with no result when the popup allows that.</summary>
    public void OnDismissedByTappingOutsideOfPopup()
    {
        if (CanBeDismissedByTappingOutsideOfPopup)
            Close();
    }
}

public static class PopupExtensions
{
    /// <summary>Opens the popup over the page on view (the app's navigation page shows its current page) and completes
    /// with the result passed to Close.</summary>
    public static Task<object> ShowPopupAsync(this Page page, Popup popup, CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        return popup.Open(page is NavigationPage navigation ? navigation.CurrentPage : page).WaitAsync(token);
    }
}
