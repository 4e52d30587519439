/*
 * Builds a chat-style message thread page in code and leaves all data and actions to a
 * TextMessagePopupViewModel through bindings. Messages feeds the list, EnteredMessage holds the
 * draft, and the Send, Presets, Back and Refresh buttons call its commands. Two layouts are built:
 * an iOS scroll view with the list above a fixed input row, and an Android list that carries its
 * input row as a sticky footer. An OnPlatform value picks which layout becomes the page content,
 * and OnAppearing scrolls the lists to the newest message.
 */
namespace TalviBex.View;

using System.Collections.Generic;
using System.Linq;
using TalviBex.CustomControls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.ListView;
using TalviBex.Viewmodel;

/// <summary>
/// Text Message Popup Page
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TextMessagePopup : ContentPage
{
    /// <summary>
    /// Message list shown on Android
    /// </summary>
    private SfListView Walklist;

    /// <summary>
    /// Initializes a new instance of the <see cref="TextMessagePopup"/> class.
    /// </summary>
    public TextMessagePopup(TextMessagePopupViewModel viewModel)
    {
        try
        {
            // Calls the private builder below, which also registers both lists by name in a new
            // NameScope so FindByName can reach them later.
            this.InitializeComponent();
        }
        catch (Exception ex)
        {
            // A failed build is only written to debug output; construction continues and the view
            // model is still attached.
            System.Diagnostics.Debug.WriteLine($">>>>> Error in TextMessagePopup constructor: {ex}");
        }
        // The view model's back button pops this page through its stack.
        viewModel.Navigation = this.Navigation;
        // Page-level bindings such as the input row and buttons resolve against this view model,
        // while message cells are bound by the list to individual items of Messages.
        this.BindingContext = viewModel;
    }

    /// <summary>
    /// Text Message Popup Page
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Count - 1 targets the last message so the thread opens scrolled to the newest entry; an
        // empty or unset Messages list is not scrolled.
        var count = this.Walklist.ItemsSource?.Cast<object>().Count() ?? 0;
        // The count comes from enumerating ItemsSource through Cast, so any IEnumerable works;
        // with 5 messages the lists scroll to index 4.
        if (count > 0)
        {
            this.Walklist.BringIntoView(count - 1, true);
            // The iOS list is fetched by its registered name because no field holds it; both lists
            // are scrolled whichever platform is showing, since both were built.
            this.FindByName<SfListView>("iOSWalklist").BringIntoView(count - 1, true);
        }
    }

    /// <summary>
    /// Builds the page layout
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();
        NameScope.SetNameScope(this, nameScope);

        NavigationPage.SetHasNavigationBar(this, false);
        this.Title = "TextMessagePopup";

        // iOS layout
        var iosScrollView = new FixedScrollView();
        var iosTapGesture = new TapGestureRecognizer();
        iosTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "OnMessagesTapped");
        iosScrollView.GestureRecognizers.Add(iosTapGesture);

        var iosGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)),
        };

        var iosWalklist = new SfListView
        {
            Margin = new Thickness(10),
            AutoFitMode = AutoFitMode.DynamicHeight,
            IsStickyHeader = true,
            IsStickyFooter = true,
            FooterSize = 150,
            SelectionMode = Syncfusion.Maui.ListView.SelectionMode.Multiple,
            HeaderTemplate = new DataTemplate(CreateHeaderTemplate),
            ItemTemplate = new DataTemplate(LoadMessageTemplate),
        };
        ((INameScope)nameScope).RegisterName("iOSWalklist", iosWalklist);
        iosWalklist.SetBinding(SfListView.ItemsSourceProperty, "Messages");
        Grid.SetRow(iosWalklist, 0);
        iosGrid.Children.Add(iosWalklist);

        var messageGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.End,
            BackgroundColor = Colors.Transparent,
            Margin = new Thickness(10, 10, 10, 10),
        };
        Grid.SetRow(messageGrid, 1);

        var messageFrame = new Frame
        {
            CornerRadius = 10,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            BorderColor = Colors.Black,
            MinimumHeightRequest = 100,
        };
        Grid.SetColumn(messageFrame, 0);

        var messageEntry = new Entry
        {
            VerticalOptions = LayoutOptions.Center,
            BackgroundColor = Colors.White,
            FontSize = 14,
            MaxLength = 300,
            ReturnType = ReturnType.Send,
            Placeholder = "Enter message...",
            HorizontalOptions = LayoutOptions.FillAndExpand,
        };
        messageEntry.SetBinding(VisualElement.IsEnabledProperty, "MessageBoxIsEnabled");
        messageEntry.SetBinding(Entry.TextProperty, "EnteredMessage");
        messageEntry.SetBinding(Entry.ReturnCommandProperty, "SendMessageCommand");
        messageFrame.Content = messageEntry;
        messageGrid.Children.Add(messageFrame);

        var buttonStack = new StackLayout
        {
            Orientation = StackOrientation.Vertical,
            Margin = new Thickness(5),
        };
        Grid.SetColumn(buttonStack, 1);

        var sendButton = new MyButton
        {
            FontSize = 14,
            Text = "Send",
            Margin = new Thickness(0, 0, 5, 0),
            VerticalOptions = LayoutOptions.CenterAndExpand,
        };
        sendButton.SetBinding(Button.CommandProperty, "SendMessageCommand");
        sendButton.SetBinding(VisualElement.IsEnabledProperty, "IsNotBusy");
        buttonStack.Children.Add(sendButton);

        var presetsButton = new MyButton
        {
            FontSize = 14,
            Text = "Presets",
            Margin = new Thickness(0, 0, 5, 0),
        };
        presetsButton.SetBinding(VisualElement.IsVisibleProperty, "ShowPredefinedMessages");
        presetsButton.SetBinding(Button.CommandProperty, "PreDefinedMessageCommand");
        buttonStack.Children.Add(presetsButton);

        messageGrid.Children.Add(buttonStack);
        iosGrid.Children.Add(messageGrid);
        iosScrollView.Content = iosGrid;

        // Android layout
        this.Walklist = new SfListView
        {
            AutoFitMode = AutoFitMode.DynamicHeight,
            IsStickyHeader = true,
            IsStickyFooter = true,
            FooterSize = 100,
            SelectionMode = Syncfusion.Maui.ListView.SelectionMode.Multiple,
            CanMaintainScrollPosition = true,
            HeaderTemplate = new DataTemplate(CreateHeaderTemplate),
            ItemTemplate = new DataTemplate(LoadMessageTemplate),
            FooterTemplate = this.CreateMessageInputTemplate(),
        };
        ((INameScope)nameScope).RegisterName("Walklist", this.Walklist);
        Grid.SetRow(this.Walklist, 0);
        this.Walklist.SetBinding(SfListView.ItemsSourceProperty, "Messages");

        var androidTapGesture = new TapGestureRecognizer();
        androidTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "OnMessagesTapped");
        this.Walklist.GestureRecognizers.Add(androidTapGesture);

        var content = new OnPlatform<Microsoft.Maui.Controls.View>();
        content.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = iosScrollView });
        content.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = this.Walklist });
        this.Content = content;
    }

    /// <summary>
    /// Stands in for the hidden navigation bar: back, the subject's number and refresh, on the
    /// theme colour.
    /// </summary>
    private static object CreateHeaderTemplate()
    {
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            Padding = new Thickness(5),
        };
        header.SetBinding(VisualElement.BackgroundColorProperty, "NavigationBarBackgroundColor");

        var backButton = new MyButton { Text = "Back" };
        backButton.SetBinding(Button.CommandProperty, "BackButtonCommand");
        // The back button sits in the left Auto column, the title fills the Star column in the
        // middle, and refresh takes the right Auto column.
        header.Add(backButton, 0);

        var titleLabel = new MyLabel { TextColor = Colors.White, HorizontalTextAlignment = TextAlignment.Center };
        titleLabel.SetBinding(Label.TextProperty, "NavigationBarTitle");
        header.Add(titleLabel, 1);

        var refreshButton = new MyButton { Text = "Refresh" };
        refreshButton.SetBinding(Button.CommandProperty, "RefreshButtonCommand");
        header.Add(refreshButton, 2);

        return header;
    }

    /// <summary>
    /// Builds one message bubble per item, so GetTextColor, Body, DateSent, Status, GetMargins and
    /// GetTextBackground are read from each message rather than from the page's view model.
    /// </summary>
    private static ViewCell LoadMessageTemplate()
    {
        var bodyLabel = new MyLabel { FontSize = 14d };
        bodyLabel.SetBinding(Label.TextColorProperty, "GetTextColor");
        bodyLabel.SetBinding(Label.TextProperty, "Body");

        var dateSentLabel = new MyLabel
        {
            FontSize = 10d,
            HorizontalOptions = LayoutOptions.StartAndExpand
        };
        dateSentLabel.SetBinding(Label.TextColorProperty, "GetTextColor");
        dateSentLabel.SetBinding(Label.TextProperty, "DateSent");

        var statusLabel = new MyLabel
        {
            FontSize = 10d,
            HorizontalOptions = LayoutOptions.EndAndExpand
        };
        statusLabel.SetBinding(Label.TextColorProperty, "GetTextColor");
        statusLabel.SetBinding(Label.TextProperty, "Status");

        var footer = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        // StartAndExpand on the date and EndAndExpand on the status push the two labels to
        // opposite ends of the horizontal row.
        footer.Children.Add(dateSentLabel);
        footer.Children.Add(statusLabel);

        var content = new StackLayout();
        content.Children.Add(bodyLabel);
        content.Children.Add(footer);

        var frame = new Frame
        {
            HasShadow = true,
            Content = content
        };
        // The margin comes from the message itself, so each bubble can be offset toward its own
        // side of the thread.
        frame.SetBinding(Microsoft.Maui.Controls.View.MarginProperty, "GetMargins");
        frame.SetBinding(VisualElement.BackgroundColorProperty, "GetTextBackground");

        return new ViewCell { View = frame };
    }

    /// <summary>
    /// Returns a template so the list creates its own footer view; it mirrors the iOS input row but
    /// uses TextEntry with values set through its bindable properties.
    /// </summary>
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
            Grid.SetRow(grid, 1);

            var frame = new Frame
            {
                CornerRadius = 10f,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Colors.Transparent
            };
            Grid.SetColumn(frame, 0);
            // The border colour follows the app theme, using the Black resource in light mode and
            // the White resource in dark mode, both found through LookupColor.
            frame.SetAppThemeColor(Microsoft.Maui.Controls.Frame.BorderColorProperty, LookupColor("Black"), LookupColor("White"));

            var entry = new TextEntry
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            entry.SetBinding(VisualElement.IsEnabledProperty, "MessageBoxIsEnabled");
            entry.SetValue(TextEntry.FontSizeProperty, 14d);
            entry.SetValue(TextEntry.MaxLengthProperty, 300);
            entry.SetBinding(TextEntry.TextProperty, "EnteredMessage");
            entry.SetValue(TextEntry.ReturnTypeProperty, ReturnType.Send);
            // Pressing the keyboard's Send return key runs the same SendMessageCommand as the Send
            // button.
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
            // The Send button is enabled while no send is running, separate from the entry's
            // MessageBoxIsEnabled, so the two can differ.
            sendButton.SetBinding(VisualElement.IsEnabledProperty, "IsNotBusy");
            buttons.Children.Add(sendButton);

            var presetsButton = new MyButton
            {
                FontSize = 14d,
                Text = "Presets",
                Margin = new Thickness(0, 0, 5, 0)
            };
            // When ShowPredefinedMessages is false the Presets button is hidden entirely, not just
            // disabled.
            presetsButton.SetBinding(VisualElement.IsVisibleProperty, "ShowPredefinedMessages");
            presetsButton.SetBinding(Button.CommandProperty, "PreDefinedMessageCommand");
            buttons.Children.Add(presetsButton);

            grid.Children.Add(buttons);
            return grid;
        });
    }

    /// <summary>
    /// Looks in the page's own Resources first and then in the application's; a key found in
    /// neither, or a value that is not a Color, yields null.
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
