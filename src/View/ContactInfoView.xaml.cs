using TalviBex.CustomControls;
using TalviBex.ViewModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace TalviBex.View;

public partial class ContactInfoView : ContentView
{
    public ContactInfoView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Bindings use property names only, so they resolve against whatever BindingContext this view
    /// inherits.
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
        FirstName_Entry.Visual = VisualMarker.Material;
        NameContainer.Children.Add(FirstName_Entry);

        LastName_Entry = new TextEntry();
        LastName_Entry.SetBinding(TextEntry.PlaceholderProperty, "LastNameHint");
        LastName_Entry.SetValue(TextEntry.ReturnTypeProperty, ReturnType.Default);
        LastName_Entry.SetBinding(VisualElement.IsVisibleProperty, "LastNameVisible");
        LastName_Entry.SetBinding(TextEntry.TextProperty, "LastName");
        LastName_Entry.SetValue(TextEntry.EntryTypeProperty, TextEntry.TextEntryType.TitleCase);
        Grid.SetRow(LastName_Entry, 0);
        Grid.SetColumn(LastName_Entry, 2);
        LastName_Entry.Visual = VisualMarker.Material;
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
        Address_Entry.Visual = VisualMarker.Material;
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
        Apartment_Entry.Visual = VisualMarker.Material;
        AddressContainer.Children.Add(Apartment_Entry);

        City_Entry = new TextEntry();
        City_Entry.SetBinding(TextEntry.PlaceholderProperty, "CityHint");
        City_Entry.SetValue(TextEntry.ReturnTypeProperty, ReturnType.Default);
        City_Entry.SetBinding(VisualElement.IsVisibleProperty, "CityVisible");
        City_Entry.SetBinding(TextEntry.TextProperty, "City");
        City_Entry.SetValue(TextEntry.EntryTypeProperty, TextEntry.TextEntryType.TitleCase);
        Grid.SetRow(City_Entry, 2);
        Grid.SetColumn(City_Entry, 0);
        City_Entry.Visual = VisualMarker.Material;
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
        State_Entry.Visual = VisualMarker.Material;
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
        Zip_Entry.Visual = VisualMarker.Material;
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
        Home_Phone_Entry.Visual = VisualMarker.Material;
        OtherContainer.Children.Add(Home_Phone_Entry);

        Cell_Phone_Entry = new NumericEntry();
        Cell_Phone_Entry.SetValue(NumericEntry.KeyboardProperty, Keyboard.Numeric);
        Cell_Phone_Entry.SetBinding(NumericEntry.PlaceholderProperty, "CellPhoneHint");
        Cell_Phone_Entry.SetBinding(NumericEntry.TextProperty, "CellPhone");
        Cell_Phone_Entry.SetBinding(VisualElement.IsVisibleProperty, "CellPhoneVisible");
        Cell_Phone_Entry.SetValue(NumericEntry.EntryTypeProperty, NumericEntry.TextEntryType.PhoneNumber);
        Cell_Phone_Entry.SetValue(NumericEntry.ReturnTypeProperty, ReturnType.Default);
        Cell_Phone_Entry.Visual = VisualMarker.Material;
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
        Email_Entry.Visual = VisualMarker.Material;
        EmailContainer.Children.Add(Email_Entry);

        ContactInfoContainer.Children.Add(EmailContainer);

        // Date section
        DateContainer = new StackLayout { Orientation = StackOrientation.Horizontal };
        SetThemeBackground(DateContainer);

        Date_Entry = new DateEntry { HorizontalOptions = LayoutOptions.FillAndExpand };
        Date_Entry.SetBinding(DateEntry.PlaceholderProperty, "DateHint");
        Date_Entry.SetBinding(VisualElement.IsVisibleProperty, "DateVisible");
        Date_Entry.SetBinding(DateEntry.DateProperty, "Date");
        Date_Entry.Visual = VisualMarker.Material;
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

    private static void SetThemeBackground(VisualElement element)
    {
        // Requires a running Application whose resources hold Color entries keyed "White" and
        // "Black"; otherwise this throws.
        var resources = Application.Current!.Resources;
        element.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)resources["White"], (Color)resources["Black"]);
    }
}
