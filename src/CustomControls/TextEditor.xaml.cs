using System.Windows.Input;
using CommunityToolkit.Maui.Core.Platform;
using TalviBex.Utils;
using Keyboard = Microsoft.Maui.Keyboard;

namespace TalviBex.CustomControls;

public partial class TextEditor : ContentView
{
    /// <summary>
    /// Two-way is the default binding mode here, so a binding on Text that gives no mode both reads
    /// from and writes back to its source.
    /// </summary>
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextEditor), defaultBindingMode: BindingMode.TwoWay);
    public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(TextEditor));
    public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create(nameof(ReturnType), typeof(ReturnType), typeof(TextEditor));
    public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(TextEditor), 32767);
    public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(TextEditor));
    /// <summary>
    /// The default size is picked once, when this static field is initialized: 16 on mobile devices
    /// and 20 elsewhere.
    /// </summary>
    public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(TextEditor), DeviceHelper.IsMobile ? 16.0 : 20.0);
    public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(TextEditor));
    public static readonly BindableProperty ReturnCommandProperty = BindableProperty.Create(nameof(ReturnCommand), typeof(ICommand), typeof(TextEditor));
    /// <summary>
    /// The callback runs only when EditorType actually changes. Setting it to its default None
    /// therefore does not run OnEditorTypeChanged.
    /// </summary>
    public static readonly BindableProperty EditorTypeProperty = BindableProperty.Create(nameof(EditorType), typeof(TextEditorType), typeof(TextEditor), TextEditorType.None, propertyChanged: OnEditorTypeChanged);

    public enum TextEditorType
    {
        None = 0,
        Uppercase = 1,
        TitleCase = 2,
        PhoneNumber = 3,
    }

    public string Text
    {
        get { return (string)GetValue(TextProperty); }
        set { SetValue(TextProperty, value); }
    }

    public string Placeholder
    {
        get { return (string)GetValue(PlaceholderProperty); }
        set { SetValue(PlaceholderProperty, value); }
    }

    public ReturnType ReturnType
    {
        get { return (ReturnType)GetValue(ReturnTypeProperty); }
        set { SetValue(ReturnTypeProperty, value); }
    }

    public bool IsPassword
    {
        get { return (bool)GetValue(IsPasswordProperty); }
        set { SetValue(IsPasswordProperty, value); }
    }
    public int MaxLength
    {
        get { return (int)GetValue(MaxLengthProperty); }
        set { SetValue(MaxLengthProperty, value); }
    }

    public Keyboard Keyboard
    {
        get { return (Keyboard)GetValue(KeyboardProperty); }
        set { SetValue(KeyboardProperty, value); }
    }

    public double FontSize
    {
        get { return (double)GetValue(FontSizeProperty); }
        set { SetValue(FontSizeProperty, value); }
    }
    public ICommand ReturnCommand
    {
        get { return (ICommand)GetValue(ReturnCommandProperty); }
        set { SetValue(ReturnCommandProperty, value); }
    }

    public TextEditorType EditorType
    {
        get { return (TextEditorType)GetValue(EditorTypeProperty); }
        set { SetValue(EditorTypeProperty, value); }
    }

    /// <summary>
    /// These three events relay the inner editor's events, and the inner editor is passed on as the
    /// sender.
    /// </summary>
    public event EventHandler<EventArgs> Completed;
    public event EventHandler<TextChangedEventArgs> TextChanged;
    public event EventHandler<FocusEventArgs> Focused;

    public TextEditor()
    {
        InitializeComponent();
        // The EditorType callback does not run for the default None value, so the plain keyboard
        // is assigned here instead.
        CurrentEditor.Keyboard = Keyboard.Create(KeyboardFlags.None);
    }

    public void CurrentFocus()
    {
        CurrentEditor.Focus();
    }
    public void Unfocus()
    {
        CurrentEditor.Unfocus();
        // The task from HideKeyboardAsync is not awaited, so this method can return before the
        // keyboard is hidden.
        CurrentEditor.HideKeyboardAsync(CancellationToken.None);
    }

    /// <summary>
    /// Maps the editor type to a keyboard capitalization mode. PhoneNumber falls into the default
    /// branch and gets the plain keyboard, so phone handling happens only when focus is lost. If
    /// creating or assigning the keyboard throws, the exception is swallowed and the previous
    /// keyboard stays in place.
    /// </summary>
    private static void OnEditorTypeChanged(BindableObject bindable, object oldvalue, object newvalue)
    {
        TextEditor control = (TextEditor)bindable;

        try
        {
            switch ((TextEditorType)newvalue)
            {
                case TextEditorType.Uppercase:
                    control.CurrentEditor.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);
                    break;
                case TextEditorType.TitleCase:
                    control.CurrentEditor.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeWord);
                    break;
                case TextEditorType.None:
                    control.CurrentEditor.Keyboard = Keyboard.Create(KeyboardFlags.None);
                    break;
                default:
                    control.CurrentEditor.Keyboard = Keyboard.Create(KeyboardFlags.None);
                    break;
            }
        }
        catch (Exception)
        {
        }
    }

    private void CurrentEditor_TextChanged(object sender, TextChangedEventArgs e)
    {
        // A null new text skips both the uppercase rewrite and the relaying of the event.
        if (e.NewTextValue == null)
            return;

        if (EditorType == TextEditorType.Uppercase)
        {
            // check if there is lowercase
            if (!System.Text.RegularExpressions.Regex.IsMatch(e.NewTextValue, @"^[A-Z]*$"))
            {
                // Setting Text raises TextChanged again before this call returns, and that call
                // forwards the uppercased text; this original one is then not forwarded. The regex
                // also rejects digits and spaces, so such text is written back even when it is
                // already uppercase.
                var editor = (Editor)sender;
                editor.Text = e.NewTextValue.ToUpperInvariant();
                editor.CursorPosition = editor.Text.Length;
            }
        }

        // Events are relayed only if the editor still holds this event's text. When a nested
        // TextChanged has already replaced the text, this outer call compares against a stale
        // value and is dropped. For other editor types the two values normally match, so every
        // change is relayed.
        if (((Editor)sender).Text == e.NewTextValue)
            TextChanged?.Invoke(sender, e);
    }

    private void CurrentEditor_Focused(object sender, FocusEventArgs e)
    {
        Focused?.Invoke(sender, e);
    }

    private void CurrentEditor_Unfocused(object sender, FocusEventArgs e)
    {
        // Formatting happens only when focus leaves the field. Only + - ( ) and spaces are
        // stripped, so any other characters stay in the digit string. Formatted text is stripped
        // back to the same digits, so leaving the field again gives the same result.
        if (EditorType == TextEditorType.PhoneNumber)
        {
            var editor = (Editor)sender;
            // strip all symbols
            string numbersOnlyText = (editor.Text ?? string.Empty).Replace("+", string.Empty).Replace("-", string.Empty).Replace("(", string.Empty).Replace(")", string.Empty).Replace(" ", string.Empty);

            var hasNumber = numbersOnlyText.Length > 0;
            // Exactly 11 characters are treated as one leading country-code digit followed by a
            // 10-digit number.
            var hasCountryCode = numbersOnlyText.Length == 11;

            if (!hasNumber)
            {
                // Text made up only of the stripped symbols becomes empty.
                editor.Text = string.Empty;
                return;
            }

            // With a country code, every group starts one position later so the first digit is
            // skipped.
            var (areaStart, exchangeStart, subscriberStart) = hasCountryCode ? (1, 4, 7) : (0, 3, 6);   // format start index of area code, exchange code, and subscriber number

            // If there are fewer than three characters, the whole string becomes the area code.
            // For example, "55" gives "(55) -".
            var areaCode = numbersOnlyText.Length >= 3 ? numbersOnlyText.Substring(areaStart, 3) : numbersOnlyText;
            // With 4 to 6 characters, the exchange takes everything after the first three. For
            // example, "55512" gives area "555" and exchange "12", which formats as "(555) 12-".
            var exchangeCode = 
                numbersOnlyText.Length switch
                {
                    var len when len > 3 && len <= 6 => numbersOnlyText[exchangeStart..],
                    var len when len > 3 => numbersOnlyText.Substring(exchangeStart, 3),
                    _ => string.Empty
                };
            // For input with no country code, this takes everything from index 6 onward. For
            // example, 12 characters leave a 6-character subscriber part.
            var subscriberNumber =  numbersOnlyText.Length > 6 ? numbersOnlyText[subscriberStart..] : string.Empty;

            // For example, "5551234567" becomes "(555) 123-4567", and "1-555-123-4567" becomes "+1
            // (555) 123-4567".
            editor.Text = hasCountryCode ? $"+{numbersOnlyText[0]} ({areaCode}) {exchangeCode}-{subscriberNumber}" : 
                $"({areaCode}) {exchangeCode}-{subscriberNumber}";
        }

    }

    /// <summary>
    /// Raised when the inner editor reports completion, and relayed to Completed subscribers.
    /// </summary>
    private void CurrentEditor_Completed(object sender, EventArgs e)
    {
        Completed?.Invoke(sender, e);
    }
}
