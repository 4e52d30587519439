using TalviBex.CustomControls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace TalviBex.View;

public partial class TextMessagePopup : ContentPage
{
	public TextMessagePopup()
	{
		try
		{
			InitializeComponent();
		}
		catch (Exception ex)
		{
			// A failure in InitializeComponent is only logged, so the page can still be built.
			System.Diagnostics.Debug.WriteLine($">>>>> Error in TextMessagePopup constructor: {ex}");
		}
	}

	private DataTemplate CreateMessageInputTemplate()
	{
		return new DataTemplate(() =>
		{
			var grid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition(GridLength.Star),
					new ColumnDefinition(GridLength.Auto)
				},
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				BackgroundColor = Colors.Transparent,
				Margin = new Thickness(10, 10, 10, 10)
			};
			// Places the input bar in row 1 of the parent grid.
			Grid.SetRow(grid, 1);

			var frame = new Frame
			{
				CornerRadius = 10f,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Colors.Transparent
			};
			Grid.SetColumn(frame, 0);
			// Border follows the system theme: black in light mode, white in dark mode.
			frame.SetAppThemeColor(Frame.BorderColorProperty, LookupColor("Black"), LookupColor("White"));

			var entry = new TextEntry
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			entry.SetBinding(VisualElement.IsEnabledProperty, "MessageBoxIsEnabled");
			entry.SetValue(TextEntry.FontSizeProperty, 14d);
			// Caps typed input at 300 characters.
			entry.SetValue(TextEntry.MaxLengthProperty, 300);
			entry.SetBinding(TextEntry.TextProperty, "EnteredMessage");
			entry.SetValue(TextEntry.ReturnTypeProperty, ReturnType.Send);
			// The keyboard's Send key and the Send button run the same SendMessageCommand, so both
			// paths behave alike.
			entry.SetBinding(TextEntry.ReturnCommandProperty, "SendMessageCommand");
			entry.SetValue(TextEntry.PlaceholderProperty, "Enter message...");
			frame.Content = entry;
			grid.Children.Add(frame);

			var buttons = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Margin = new Thickness(5)
			};
			Grid.SetColumn(buttons, 1);

			var sendButton = new MyButton
			{
				FontSize = 14d,
				Text = "Send",
				Margin = new Thickness(0, 0, 5, 0),
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			sendButton.SetBinding(Button.CommandProperty, "SendMessageCommand");
			// The Send button is enabled by EnableSendMessageFilter, separate from the entry's
			// MessageBoxIsEnabled, so the two can differ.
			sendButton.SetBinding(VisualElement.IsEnabledProperty, "EnableSendMessageFilter");
			buttons.Children.Add(sendButton);

			var presetsButton = new MyButton
			{
				FontSize = 14d,
				Text = "Presets",
				Margin = new Thickness(0, 0, 5, 0)
			};
			// The Presets button is shown only while ShowPredefinedMessages is true.
			presetsButton.SetBinding(VisualElement.IsVisibleProperty, "ShowPredefinedMessages");
			presetsButton.SetBinding(Button.CommandProperty, "PreDefinedMessageCommand");
			buttons.Children.Add(presetsButton);

			grid.Children.Add(buttons);
			return grid;
		});
	}

	/// <summary>
	/// Looks in the page's own resources first, then the application's; returns null when the key
	/// is missing or the value is not a Color.
	/// </summary>
	private Color LookupColor(string key)
	{
		if (Resources.TryGetValue(key, out var value))
			return value as Color;
		if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
			return value as Color;
		return null;
	}
}
