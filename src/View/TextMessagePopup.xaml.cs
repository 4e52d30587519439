namespace TalviBex.View;

using System.Collections.Generic;
using System.Linq;
using TalviBex.CustomControls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.ListView;

/// <summary>
/// Text Message Popup Page
/// </summary>
public partial class TextMessagePopup : ContentPage
{
    /// <summary>
    /// Message list shown on Android
    /// </summary>
    private SfListView Walklist;

    /// <summary>
    /// Initializes a new instance of the <see cref="TextMessagePopup"/> class.
    /// </summary>
    public TextMessagePopup()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Text Message Popup Page
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Count() - 1 targets the last message so the thread opens scrolled to the newest entry;
        // with an empty or unset Messages list the index is -1 or ItemsSource is null.
        this.Walklist.BringIntoView(this.Walklist.ItemsSource.Cast<object>().Count() - 1, true);
        // The iOS list is scrolled using the Android list's count; both bind to Messages.
        this.FindByName<SfListView>("iOSWalklist").BringIntoView(this.Walklist.ItemsSource.Cast<object>().Count() - 1, true);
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
            HeaderTemplate = new DataTemplate(this.CreateIosHeaderTemplate),
            ItemTemplate = new DataTemplate(this.CreateIosItemTemplate),
        };
        nameScope.RegisterName("iOSWalklist", iosWalklist);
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
            HeaderTemplate = new DataTemplate(this.CreateAndroidHeaderTemplate),
            ItemTemplate = new DataTemplate(this.CreateAndroidItemTemplate),
            FooterTemplate = new DataTemplate(this.CreateAndroidFooterTemplate),
        };
        nameScope.RegisterName("Walklist", this.Walklist);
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
}
