// Stand-in for CommunityToolkit.Maui.Core.Platform.KeyboardExtensions: hiding the soft keyboard
// takes the focus from the text view.
namespace CommunityToolkit.Maui.Core.Platform;

public static class KeyboardExtensions
{
    /// <summary>Unfocuses the view; true when it had the focus (and so the keyboard).</summary>
    public static Task<bool> HideKeyboardAsync(this ITextInput targetView, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        if (targetView is not VisualElement { IsFocused: true } view)
            return Task.FromResult(false);
        view.Unfocus();
        // The phone's text view gives up the focus with its keyboard, as the platform reports it.
        ((IView)view).IsFocused = false;
        return Task.FromResult(true);
    }
}
