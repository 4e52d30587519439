// Stand-in for Syncfusion.Maui.Inputs' SfMaskedEntry: an entry whose typed text is fitted to Mask (0 and 9 take a digit,
// L a letter, A a letter or digit, any other mask character is shown as is, open places show the prompt _). Value is the
// fitted text, prompts and literals included; the entry shows it, or nothing (so the placeholder) while no place is filled.
using System.Text;
using Microsoft.Maui.Controls;

namespace Syncfusion.Maui.Inputs;

public enum MaskedEntryMaskType { Simple }

public class SfMaskedEntry : Entry
{
    const char Prompt = '_';

    public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(string), typeof(SfMaskedEntry), null, BindingMode.TwoWay, propertyChanged: OnValueChanged);
    public static readonly BindableProperty HidePromptOnLeaveProperty = BindableProperty.Create(nameof(HidePromptOnLeave), typeof(bool), typeof(SfMaskedEntry), false);

    bool fitting;

    public string Value { get => (string)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public string Mask { get; set; }
    public MaskedEntryMaskType MaskType { get; set; }
    public bool ShowBorder { get; set; }
    public bool HidePromptOnLeave { get => (bool)GetValue(HidePromptOnLeaveProperty); set => SetValue(HidePromptOnLeaveProperty, value); }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        if (propertyName != TextProperty.PropertyName || fitting)
            return;
        // Typed text: fit it to the mask, show the fitted text and pass it on as Value.
        var fitted = Fit(Text, out bool filled);
        fitting = true;
        Text = filled ? fitted : string.Empty;
        Value = fitted;
        fitting = false;
    }

    static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var entry = (SfMaskedEntry)bindable;
        if (entry.fitting)
            return;
        var fitted = entry.Fit((string)newValue, out bool filled);
        entry.fitting = true;
        entry.Text = filled ? fitted : string.Empty;
        entry.fitting = false;
    }

    string Fit(string input, out bool filled)
    {
        filled = false;
        if (string.IsNullOrEmpty(Mask))
        {
            filled = !string.IsNullOrEmpty(input);
            return input;
        }
        var text = new StringBuilder();
        int next = 0;
        input ??= string.Empty;
        foreach (char place in Mask)
        {
            Func<char, bool> fits = place switch
            {
                '0' or '9' => char.IsDigit,
                'L' => char.IsLetter,
                'A' => char.IsLetterOrDigit,
                _ => null,
            };
            if (fits == null)
            {
                if (next < input.Length && input[next] == place)
                    next++;
                text.Append(place);
                continue;
            }
            // Other characters are skipped; a prompt keeps its place open.
            while (next < input.Length && input[next] != Prompt && !fits(input[next]))
                next++;
            char typed = next < input.Length ? input[next++] : Prompt;
            filled |= fits(typed);
            text.Append(fits(typed) ? typed : Prompt);
        }
        return text.ToString();
    }
}
