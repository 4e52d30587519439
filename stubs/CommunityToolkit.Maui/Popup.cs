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

    TaskCompletionSource<object> result = new();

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

    /// <summary>The value given to Close; completes when the popup closes.</summary>
    public Task<object> Result => result.Task;

    internal void Open(Page parent)
    {
        if (result.Task.IsCompleted)
            result = new TaskCompletionSource<object>();
        Parent = parent;
        openPopups.Add(this);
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
    /// <summary>Opens the popup over the page on view and completes with the result passed to Close.</summary>
    public static Task<object> ShowPopupAsync(this Page page, Popup popup, CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        if (page.Navigation.ModalStack.Count > 0)
            page = page.Navigation.ModalStack[^1];
        popup.Open(CurrentPage(page));
        return popup.Result.WaitAsync(token);
    }

    static Page CurrentPage(Page page) => page switch
    {
        Shell shell when shell.CurrentPage != null => CurrentPage(shell.CurrentPage),
        NavigationPage navigation when navigation.CurrentPage != null => CurrentPage(navigation.CurrentPage),
        FlyoutPage flyout when flyout.Detail != null => CurrentPage(flyout.Detail),
        TabbedPage tabbed when tabbed.CurrentPage != null => CurrentPage(tabbed.CurrentPage),
        _ => page,
    };
}
