/*
 * Wraps an inner Entry in a reusable view and exposes bindable properties for its text, hint,
 * keyboard, return key, length limit and font size. When the inner entry's text changes, the
 * handler rewrites it for the chosen EntryType and moves the cursor to the end. It then raises
 * this view's TextChanged, so subscribers see each corrected value once. Focus on the inner entry
 * is passed on through Focused.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using CommunityToolkit.Maui.Core.Platform;

namespace TalviBex.CustomControls;

/// <summary>
/// A text field with a floating hint; EntryType rewrites what is typed in upper or title case.
/// </summary>
public partial class TextEntry : ContentView
{
	public enum TextEntryType
	{
		None,
		Uppercase,
		TitleCase
	}

	/// <summary>
	/// Two-way by default, so edits in the field flow back to the bound source without setting Mode
	/// in XAML.
	/// </summary>
	public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextEntry), defaultBindingMode: BindingMode.TwoWay);
	public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(TextEntry));
	public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create(nameof(ReturnType), typeof(ReturnType), typeof(TextEntry));
	public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(TextEntry), 50);
	public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(TextEntry), Keyboard.Default);
	/// <summary>
	/// 16 on phones and 20 on tablets and desktops, evaluated once when the type is first loaded.
	/// </summary>
	public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(TextEntry), TalviBex.Utils.DeviceHelper.IsMobile ? 16d : 20d);
	public static readonly BindableProperty ReturnCommandProperty = BindableProperty.Create(nameof(ReturnCommand), typeof(System.Windows.Input.ICommand), typeof(TextEntry));
	public static readonly BindableProperty EntryTypeProperty = BindableProperty.Create(nameof(EntryType), typeof(TextEntryType), typeof(TextEntry), TextEntryType.None);

	public string Text
	{
		get => (string)GetValue(TextProperty);
		set => SetValue(TextProperty, value);
	}
	public string Placeholder
	{
		get => (string)GetValue(PlaceholderProperty);
		set => SetValue(PlaceholderProperty, value);
	}
	public ReturnType ReturnType
	{
		get => (ReturnType)GetValue(ReturnTypeProperty);
		set => SetValue(ReturnTypeProperty, value);
	}
	public int MaxLength
	{
		get => (int)GetValue(MaxLengthProperty);
		set => SetValue(MaxLengthProperty, value);
	}
	public Keyboard Keyboard
	{
		get => (Keyboard)GetValue(KeyboardProperty);
		set => SetValue(KeyboardProperty, value);
	}
	public double FontSize
	{
		get => (double)GetValue(FontSizeProperty);
		set => SetValue(FontSizeProperty, value);
	}
	public System.Windows.Input.ICommand ReturnCommand
	{
		get => (System.Windows.Input.ICommand)GetValue(ReturnCommandProperty);
		set => SetValue(ReturnCommandProperty, value);
	}
	public TextEntryType EntryType
	{
		get => (TextEntryType)GetValue(EntryTypeProperty);
		set => SetValue(EntryTypeProperty, value);
	}
	public event EventHandler<TextChangedEventArgs> TextChanged;
	public event EventHandler<FocusEventArgs> Focused;

	public TextEntry()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Besides dropping focus, asks the toolkit to hide the soft keyboard; that request is not
	/// awaited, so it may finish after this method returns.
	/// </summary>
	public void Unfocus()
	{
		CurrentEntry.Unfocus();
		CurrentEntry.HideKeyboardAsync(CancellationToken.None);
	}

	void CurrentEntry_TextChanged(object sender, TextChangedEventArgs e)
	{
		// Null text is neither rewritten nor forwarded to subscribers.
		if (e.NewTextValue == null)
			return;

		var entry = (Entry)sender;
		// Text is only reassigned when it differs, so the TextChanged raised by the assignment
		// stops at this check.
		if (EntryType == TextEntryType.Uppercase && !Regex.IsMatch(e.NewTextValue, @"^[A-Z]*$"))
		{
			// Typing "ab" sets "AB", and that nested change passes the regex and forwards "AB";
			// this outer call then skips forwarding "ab". Text such as "A1" fails the regex but
			// uppercases to itself, so no nested change fires and it is forwarded here.
			entry.Text = e.NewTextValue.ToUpperInvariant();
			entry.CursorPosition = entry.Text.Length;
		}
		else if (EntryType == TextEntryType.TitleCase)
		{
			// Uses en-US rules whatever the phone's culture, so "new york" becomes "New York",
			// while a word typed wholly in capitals stays as it is.
			string textToBind = new CultureInfo("en-US", false).TextInfo.ToTitleCase(e.NewTextValue);
			if (entry.Text != textToBind)
			{
				entry.Text = textToBind;
			}
			// Runs even when nothing was rewritten, so the caret jumps to the end after every
			// change, including edits made in the middle.
			entry.CursorPosition = entry.Text.Length;
		}

		// A reassignment above has forwarded the corrected text from its own TextChanged, so the
		// uncorrected text is not forwarded after it.
		if (entry.Text == e.NewTextValue)
			TextChanged?.Invoke(sender, e);
	}

	void CurrentEntry_Focused(object sender, FocusEventArgs e)
	{
		// The sender is the inner entry, not this view.
		Focused?.Invoke(sender, e);
	}
}
