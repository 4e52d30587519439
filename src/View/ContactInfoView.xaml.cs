/*
 * Builds a contact form in code with name, address, phone, e-mail and date fields, plus a list of
 * extra questions. Every field takes its text, hint and visibility from view-model properties
 * named by string. The constructor first builds the tree, then attaches the caller's command to
 * the e-mail field, and only then sets the binding context.
 */
using System.Windows.Input;
using TalviBex.CustomControls;
using TalviBex.Viewmodel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace TalviBex.View;

public partial class ContactInfoView : ContentView
{
    private StackLayout ContactInfoContainer, OtherContainer, EmailContainer, DateContainer;
    private Grid NameContainer, AddressContainer;
    private TextEntry FirstName_Entry, LastName_Entry, Address_Entry, Apartment_Entry, City_Entry, State_Entry, Email_Entry;
    private NumericEntry Zip_Entry, Home_Phone_Entry, Cell_Phone_Entry;
    private DateEntry Date_Entry;

    /// <summary>
    /// The keyboard's Done key on the e-mail field, the last one, moves on like the NEXT button.
    /// </summary>
    public ContactInfoView(ContactInfoViewModel viewModel, ICommand nextCommand)
    {
        // Email_Entry is null until the tree is built, so this call has to come before the command
        // is assigned.
        InitializeComponent();
        Email_Entry.ReturnCommand = nextCommand;
        BindingContext = viewModel;
    }

    /// <summary>
    /// Builds the whole visual tree and assigns it to Content. All the fields above are set here.
    /// </summary>
    private void InitializeComponent()
    {
        var scrollView = new FixedScrollView();

        ContactInfoContainer = new StackLayout { Margin = new Thickness(5, 0, 0, 0) };

        // Name section
        var nameLabel = new MyLabel { Text = "Name" };
        nameLabel.SetBinding(VisualElement.IsVisibleProperty, "NameContainerVisible");
        ContactInfoContainer.Children.Add(nameLabel);

        NameContainer = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Star) },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(5)),
                new ColumnDefinition(GridLength.Star)
            }
        };
        SetThemeBackground(NameContainer);

        FirstName_Entry = new TextEntry();
        FirstName_Entry.SetBinding(TextEntry.PlaceholderProperty, "FirstNameHint");
        FirstName_Entry.SetValue(TextEntry.ReturnTypeProperty, ReturnType.Default);
        FirstName_Entry.SetBinding(VisualElement.IsVisibleProperty, "FirstNameVisible");
        Grid.SetRow(FirstName_Entry, 0);
        Grid.SetColumn(FirstName_Entry, 0);
        FirstName_Entry.SetBinding(TextEntry.TextProperty, "FirstName");
        FirstName_Entry.SetValue(TextEntry.EntryTypeProperty, TextEntry.TextEntryType.TitleCase);
        NameContainer.Children.Add(FirstName_Entry);

        LastName_Entry = new TextEntry();
        LastName_Entry.SetBinding(TextEntry.PlaceholderProperty, "LastNameHint");
        LastName_Entry.SetValue(TextEntry.ReturnTypeProperty, ReturnType.Default);
        LastName_Entry.SetBinding(VisualElement.IsVisibleProperty, "LastNameVisible");
        LastName_Entry.SetBinding(TextEntry.TextProperty, "LastName");
        LastName_Entry.SetValue(TextEntry.EntryTypeProperty, TextEntry.TextEntryType.TitleCase);
        Grid.SetRow(LastName_Entry, 0);
        Grid.SetColumn(LastName_Entry, 2);
        NameContainer.Children.Add(LastName_Entry);

        ContactInfoContainer.Children.Add(NameContainer);

        // Address section
        var addressLabel = new MyLabel { Text = "Address" };
        addressLabel.SetBinding(VisualElement.IsVisibleProperty, "AddressContainerVisible");
        ContactInfoContainer.Children.Add(addressLabel);

        AddressContainer = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star)
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(5)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(5)),
                new ColumnDefinition(GridLength.Star)
            }
        };
        SetThemeBackground(AddressContainer);

        Address_Entry = new TextEntry();
        Address_Entry.SetBinding(TextEntry.PlaceholderProperty, "AddressHint");
        Address_Entry.SetValue(TextEntry.ReturnTypeProperty, ReturnType.Default);
        Address_Entry.SetBinding(VisualElement.IsVisibleProperty, "AddressVisible");
        Grid.SetRow(Address_Entry, 0);
        Grid.SetColumn(Address_Entry, 0);
        Grid.SetColumnSpan(Address_Entry, 5);
        Address_Entry.SetValue(TextEntry.EntryTypeProperty, TextEntry.TextEntryType.TitleCase);
        Address_Entry.SetBinding(TextEntry.TextProperty, "Address");
        AddressContainer.Children.Add(Address_Entry);

        Apartment_Entry = new TextEntry();
        Apartment_Entry.SetBinding(TextEntry.PlaceholderProperty, "Address2Hint");
        Apartment_Entry.SetValue(TextEntry.ReturnTypeProperty, ReturnType.Default);
        Apartment_Entry.SetBinding(VisualElement.IsVisibleProperty, "Address2Visible");
        Apartment_Entry.SetBinding(TextEntry.TextProperty, "Address2");
        Apartment_Entry.SetValue(TextEntry.EntryTypeProperty, TextEntry.TextEntryType.TitleCase);
        Grid.SetRow(Apartment_Entry, 1);
        Grid.SetColumn(Apartment_Entry, 0);
        Grid.SetColumnSpan(Apartment_Entry, 5);
        AddressContainer.Children.Add(Apartment_Entry);

        City_Entry = new TextEntry();
        City_Entry.SetBinding(TextEntry.PlaceholderProperty, "CityHint");
        City_Entry.SetValue(TextEntry.ReturnTypeProperty, ReturnType.Default);
        City_Entry.SetBinding(VisualElement.IsVisibleProperty, "CityVisible");
        City_Entry.SetBinding(TextEntry.TextProperty, "City");
        City_Entry.SetValue(TextEntry.EntryTypeProperty, TextEntry.TextEntryType.TitleCase);
        Grid.SetRow(City_Entry, 2);
        Grid.SetColumn(City_Entry, 0);
        AddressContainer.Children.Add(City_Entry);

        State_Entry = new TextEntry();
        Grid.SetRow(State_Entry, 2);
        Grid.SetColumn(State_Entry, 2);
        State_Entry.SetBinding(TextEntry.PlaceholderProperty, "StateHint");
        State_Entry.SetBinding(VisualElement.IsVisibleProperty, "StateVisible");
        State_Entry.SetValue(TextEntry.ReturnTypeProperty, ReturnType.Default);
        State_Entry.SetBinding(TextEntry.TextProperty, "State");
        State_Entry.SetValue(TextEntry.MaxLengthProperty, 2);
        State_Entry.SetValue(TextEntry.EntryTypeProperty, TextEntry.TextEntryType.Uppercase);
        AddressContainer.Children.Add(State_Entry);

        Zip_Entry = new NumericEntry();
        Zip_Entry.SetBinding(NumericEntry.PlaceholderProperty, "ZipHint");
        Zip_Entry.SetValue(NumericEntry.ReturnTypeProperty, ReturnType.Default);
        Zip_Entry.SetValue(NumericEntry.MaxLengthProperty, 5);
        Zip_Entry.SetBinding(VisualElement.IsVisibleProperty, "ZipVisible");
        Zip_Entry.SetValue(NumericEntry.KeyboardProperty, Keyboard.Numeric);
        Zip_Entry.SetBinding(NumericEntry.TextProperty, "Zip");
        Grid.SetRow(Zip_Entry, 2);
        Grid.SetColumn(Zip_Entry, 4);
        AddressContainer.Children.Add(Zip_Entry);

        ContactInfoContainer.Children.Add(AddressContainer);

        // Other section
        var otherLabel = new MyLabel { Text = "Other" };
        ContactInfoContainer.Children.Add(otherLabel);

        OtherContainer = new StackLayout();
        SetThemeBackground(OtherContainer);

        Home_Phone_Entry = new NumericEntry();
        Home_Phone_Entry.SetValue(NumericEntry.KeyboardProperty, Keyboard.Numeric);
        Home_Phone_Entry.SetBinding(NumericEntry.PlaceholderProperty, "HomePhoneHint");
        Home_Phone_Entry.SetValue(NumericEntry.ReturnTypeProperty, ReturnType.Default);
        Home_Phone_Entry.SetBinding(VisualElement.IsVisibleProperty, "HomePhoneVisible");
        Home_Phone_Entry.SetBinding(NumericEntry.TextProperty, "HomePhone");
        Home_Phone_Entry.SetValue(NumericEntry.EntryTypeProperty, NumericEntry.TextEntryType.PhoneNumber);
        OtherContainer.Children.Add(Home_Phone_Entry);

        Cell_Phone_Entry = new NumericEntry();
        Cell_Phone_Entry.SetValue(NumericEntry.KeyboardProperty, Keyboard.Numeric);
        Cell_Phone_Entry.SetBinding(NumericEntry.PlaceholderProperty, "CellPhoneHint");
        Cell_Phone_Entry.SetBinding(NumericEntry.TextProperty, "CellPhone");
        Cell_Phone_Entry.SetBinding(VisualElement.IsVisibleProperty, "CellPhoneVisible");
        Cell_Phone_Entry.SetValue(NumericEntry.EntryTypeProperty, NumericEntry.TextEntryType.PhoneNumber);
        Cell_Phone_Entry.SetValue(NumericEntry.ReturnTypeProperty, ReturnType.Default);
        OtherContainer.Children.Add(Cell_Phone_Entry);

        ContactInfoContainer.Children.Add(OtherContainer);

        // Email section
        EmailContainer = new StackLayout { BackgroundColor = Colors.White };

        Email_Entry = new TextEntry();
        Email_Entry.SetValue(TextEntry.KeyboardProperty, Keyboard.Email);
        Email_Entry.SetBinding(TextEntry.PlaceholderProperty, "EmailHint");
        Email_Entry.SetBinding(VisualElement.IsVisibleProperty, "IsEmailMagic", BindingMode.TwoWay);
        Email_Entry.SetBinding(TextEntry.TextProperty, "Email");
        Email_Entry.SetValue(TextEntry.ReturnTypeProperty, ReturnType.Done);
        EmailContainer.Children.Add(Email_Entry);

        ContactInfoContainer.Children.Add(EmailContainer);

        // Date section
        DateContainer = new StackLayout { Orientation = StackOrientation.Horizontal };
        SetThemeBackground(DateContainer);

        Date_Entry = new DateEntry { HorizontalOptions = LayoutOptions.FillAndExpand };
        Date_Entry.SetBinding(DateEntry.PlaceholderProperty, "DateHint");
        Date_Entry.SetBinding(VisualElement.IsVisibleProperty, "DateVisible");
        Date_Entry.SetBinding(DateEntry.DateProperty, "Date");
        DateContainer.Children.Add(Date_Entry);

        ContactInfoContainer.Children.Add(DateContainer);

        // Additional contact questions
        var magicQuestionsView = new CollectionView();
        magicQuestionsView.SetBinding(ItemsView.ItemsSourceProperty, "MagicContactInfoQuestions");
        magicQuestionsView.ItemTemplate = new DataTemplate(LoadMagicQuestionTemplate);
        ContactInfoContainer.Children.Add(magicQuestionsView);

        scrollView.Content = ContactInfoContainer;
        Content = scrollView;
    }

    /// <summary>
    /// DataTemplate calls this once per question and gets a fresh layout each time. The layout
    /// holds three alternative answer layouts. Each one's visibility is bound to its own flag on
    /// the question item.
    /// </summary>
    private static object LoadMagicQuestionTemplate()
    {
        var singleLineLabel = new MyLabel { HorizontalTextAlignment = TextAlignment.Center };
        singleLineLabel.SetBinding(Label.TextProperty, "Text");

        var singleLineEntry = new TextEntry();
        singleLineEntry.SetBinding(TextEntry.TextProperty, "AnswerStringValue");

        var singleLineLayout = new StackLayout
        {
            Margin = new Thickness(20),
            Orientation = StackOrientation.Vertical
        };
        singleLineLayout.SetBinding(VisualElement.IsVisibleProperty, "IsSingleLine");
        singleLineLayout.Children.Add(singleLineLabel);
        singleLineLayout.Children.Add(singleLineEntry);

        var multiLineLabel = new MyLabel { HorizontalTextAlignment = TextAlignment.Center };
        multiLineLabel.SetBinding(Label.TextProperty, "Text");

        var multiLineEditor = new Editor
        {
            BackgroundColor = Colors.Transparent,
            HeightRequest = 200
        };
        // The single-line entry and this editor both bind to AnswerStringValue, so the two layouts
        // share one answer.
        multiLineEditor.SetBinding(Editor.TextProperty, "AnswerStringValue");

        var multiLineLayout = new StackLayout { Margin = new Thickness(20) };
        multiLineLayout.SetBinding(VisualElement.IsVisibleProperty, "IsMultiLine");
        multiLineLayout.Children.Add(multiLineLabel);
        multiLineLayout.Children.Add(multiLineEditor);

        var answerCheckBox = new CheckBox();
        Grid.SetColumn(answerCheckBox, 0);
        // TwoWay, so ticking the box writes the answer back to the item.
        answerCheckBox.SetBinding(CheckBox.IsCheckedProperty, "AnswerBoolValue", BindingMode.TwoWay);

        var checkBoxLabel = new MyLabel
        {
            FontSize = 12,
            LineBreakMode = LineBreakMode.WordWrap
        };
        Grid.SetColumn(checkBoxLabel, 1);
        checkBoxLabel.SetBinding(Label.TextProperty, "Text");

        // The checkbox gets a fixed 50-unit column. The label fills the rest and wraps.
        var checkBoxGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(50)),
                new ColumnDefinition(GridLength.Star)
            }
        };
        checkBoxGrid.SetBinding(VisualElement.IsVisibleProperty, "IsCheckbox");
        checkBoxGrid.Children.Add(answerCheckBox);
        checkBoxGrid.Children.Add(checkBoxLabel);

        var rootLayout = new StackLayout { Orientation = StackOrientation.Vertical };
        rootLayout.Children.Add(singleLineLayout);
        rootLayout.Children.Add(multiLineLayout);
        rootLayout.Children.Add(checkBoxGrid);
        return rootLayout;
    }

    private static void SetThemeBackground(VisualElement element)
    {
        // Application.Current must exist, and its resources must hold Color values under the keys
        // "White" and "Black", or this lookup and cast fail.
        var resources = Application.Current!.Resources;
        // The light theme uses White and the dark theme uses Black, and the color follows theme
        // changes.
        element.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)resources["White"], (Color)resources["Black"]);
    }
}
