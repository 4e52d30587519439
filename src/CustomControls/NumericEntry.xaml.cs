/*
 * A content view around the CurrentEntry text box that exposes bindable properties and rewrites
 * the typed text according to EntryType. Uppercase and TitleCase are enforced on every text
 * change, while PhoneNumber digits are regrouped into a US-style layout only when focus is lost.
 * The Completed, TextChanged and Focused events of the inner entry are re-raised from this view.
 * TextChanged is raised only for text that needed no correction.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using CommunityToolkit.Maui.Core.Platform;
using TalviBex.Utils;
using Keyboard = Microsoft.Maui.Keyboard;
using Syncfusion.Maui.Core;

namespace TalviBex.CustomControls;

public partial class NumericEntry : ContentView
{
	/// <summary>
	/// Picks the formatting rule applied by the change and unfocus handlers; None leaves text
	/// untouched.
	/// </summary>
	public enum TextEntryType
	{
		None,
		Uppercase,
		TitleCase,
		PhoneNumber
	}

	/// <summary>
	/// Binds two-way by default, so text typed by the user flows back to the bound source without
	/// an explicit mode.
	/// </summary>
	public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextEntry), defaultBindingMode: BindingMode.TwoWay);
	public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(TextEntry));
	public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create(nameof(ReturnType), typeof(ReturnType), typeof(TextEntry));
	public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(TextEntry), 50);
	public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(TextEntry));
	/// <summary>
	/// The default font size is chosen once, when the type initializes, from whether the device is
	/// mobile.
	/// </summary>
	public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(TextEntry), DeviceHelper.IsMobile ? 16d : 20d);
	public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(TextEntry));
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
	public bool IsPassword
	{
		get => (bool)GetValue(IsPasswordProperty);
		set => SetValue(IsPasswordProperty, value);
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
	public event EventHandler<EventArgs> Completed;
	public event EventHandler<TextChangedEventArgs> TextChanged;
	public event EventHandler<FocusEventArgs> Focused;

	public NumericEntry()
	{
		InitializeComponent();
	}

	/// <summary>
	/// The keyboard-hiding call is not awaited, so this returns before the keyboard is gone.
	/// </summary>
	public void Unfocus()
	{
		CurrentEntry.Unfocus();
		CurrentEntry.HideKeyboardAsync(CancellationToken.None);
	}

	void CurrentEntry_TextChanged(System.Object sender, TextChangedEventArgs e)
	{
		if (e.NewTextValue != null)
		{
			if (EntryType == TextEntryType.Uppercase)
			{
				// Any character outside A–Z, including digits or spaces, fails the match; the text
				// is then reassigned in upper case and the cursor is moved to the end.
				if (Regex.IsMatch(e.NewTextValue, @"^[A-Z]*$") == false)
				{
					var entry = (Entry)sender;
					entry.Text = e.NewTextValue.ToUpperInvariant();
					entry.CursorPosition = entry.Text.Length;
				}
			}
			else if (EntryType == TextEntryType.TitleCase)
			{
				var entry = (Entry)sender;
				// A fixed en-US culture keeps casing the same on every device; for example "john
				// smith" becomes "John Smith".
				string textToBind = new CultureInfo("en-US", false).TextInfo.ToTitleCase(e.NewTextValue);

				if (entry.Text != textToBind)
				{
					entry.Text = textToBind;
				}

				// The cursor goes to the end on every TitleCase change, including when nothing was
				// rewritten.
				entry.CursorPosition = entry.Text.Length;
			}

			// A reassignment above has forwarded the corrected text from its own TextChanged, so
			// the uncorrected text is not forwarded after it.
			if (((Entry)sender).Text == e.NewTextValue)
				TextChanged?.Invoke(sender, e);
		}
	}

	void CurrentEntry_Focused(System.Object sender, FocusEventArgs e)
	{
		Focused?.Invoke(sender, e);
	}

	/// <summary>
	/// Phone formatting runs only here, so text stays as typed while editing.
	/// </summary>
	void CurrentEntry_Unfocused(System.Object sender, FocusEventArgs e)
	{
		if (EntryType == TextEntryType.PhoneNumber)
		{
			var entry = (Entry)sender;
			// Strips plus signs, dashes, parentheses and spaces so only the raw characters remain.
			var textToBind = (entry.Text ?? string.Empty).Replace("+", string.Empty).Replace("-", string.Empty).Replace("(", string.Empty).Replace(")", string.Empty).Replace(" ", string.Empty);
			bool hasValue = textToBind.Length > 0;
			// Exactly 11 characters is read as a leading country digit followed by a 10-digit
			// number.
			bool isUSInternationalPhone = textToBind.Length == 11;

			if (!hasValue)
			{
				entry.Text = string.Empty;
				return;
			}

			// Start indexes of the three groups, shifted by one when a country digit leads.
			var (areaCodeStartIndex, prefixStartIndex, lineStartIndex) = isUSInternationalPhone ? (1, 4, 7) : (0, 3, 6);

			var areaCode = textToBind.Length >= 3 ? textToBind.Substring(areaCodeStartIndex, 3) : textToBind;
			// A short prefix takes whatever remains after the area code; for example "55512" gives
			// area "555" and prefix "12", and is shown as "(555) 12-".
			var prefix = textToBind.Length switch
			{
				int v when v > 3 && v <= 6 => textToBind.Substring(prefixStartIndex),
				int v when v > 3 => textToBind.Substring(prefixStartIndex, 3),
				_ => string.Empty
			};
			var line = textToBind.Length > 6 ? textToBind.Substring(lineStartIndex) : string.Empty;

			// For example "5551234567" becomes "(555) 123-4567" and "15551234567" becomes "+1
			// (555) 123-4567".
			entry.Text = !isUSInternationalPhone ? $@"({areaCode}) {prefix}-{line}" : $@"+{textToBind[0]} ({areaCode}) {prefix}-{line}";
		}
	}

	public void CurrentFocus()
	{
		CurrentEntry.Focus();
	}

	void CurrentEntry_Completed(System.Object sender, EventArgs e)
	{
		Completed?.Invoke(sender, e);
	}
}
