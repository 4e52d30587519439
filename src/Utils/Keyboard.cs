/*
 * Declares HideKeyboard; its body comes from a platform-specific partial.
 */
namespace TalviBex.Utils;

public static partial class Keyboard
{
    public static partial void HideKeyboard();
}
