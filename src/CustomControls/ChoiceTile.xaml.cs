/*
 * A selectable tile view that shows a text and an optional description taken from any source
 * object, and changes its border color and control template through bindable properties. Setting
 * TileSource stores the object and reads Text and Description from it by reflection, using
 * DisplayPropertyName and DescriptionPropertyName; changing either name later re-reads from the
 * stored object. IsSelected chooses CurrentColor from BorderColor and SelectedBorderColor, and
 * IsDescriptionEnabled swaps SelectedTemplate between two resources. CurrentColor and
 * SelectedTemplate are plain properties, so each change raises OnPropertyChanged by hand for
 * bindings to see it.
 */
using System;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace TalviBex.CustomControls;

public partial class ChoiceTile : ContentView
{
    /// <summary>
    /// Last TileSource value, kept so the name-change handlers can re-read properties from it;
    /// while it is null those handlers leave Text and Description untouched.
    /// </summary>
    private object? bindingInstance;

    public static readonly BindableProperty TextProperty =
       BindableProperty.Create(nameof(Text), typeof(string), typeof(ChoiceTile));

    public string Text
    {
        get { return (string)GetValue(TextProperty); }
        set { SetValue(TextProperty, value); }
    }

    public static readonly BindableProperty DescriptionProperty =
        BindableProperty.Create(nameof(Description), typeof(string), typeof(ChoiceTile));

    public string Description
    {
        get { return (string)GetValue(DescriptionProperty); }
        set { SetValue(DescriptionProperty, value); }
    }

    public static readonly BindableProperty DisplayPropertyNameProperty =
        BindableProperty.Create(nameof(DisplayPropertyName), typeof(string), typeof(ChoiceTile), propertyChanged: OnDisplayPropertyNamePropertyChanged);

    public string DisplayPropertyName
    {
        get { return (string)GetValue(DisplayPropertyNameProperty); }
        set { SetValue(DisplayPropertyNameProperty, value); }
    }

    public static readonly BindableProperty DescriptionPropertyNameProperty =
        BindableProperty.Create(nameof(DescriptionPropertyName), typeof(string), typeof(ChoiceTile), propertyChanged: OnDescriptionPropertyNamePropertyChanged);

    public string DescriptionPropertyName
    {
        get { return (string)GetValue(DescriptionPropertyNameProperty); }
        set { SetValue(DescriptionPropertyNameProperty, value); }
    }

    public static readonly BindableProperty TileSourceProperty =
        BindableProperty.Create(nameof(TileSource), typeof(object), typeof(ChoiceTile), propertyChanged: OnTileSourcePropertyChanged);

    public object TileSource
    {
        get { return GetValue(TileSourceProperty); }
        set { SetValue(TileSourceProperty, value); }
    }

    public static readonly BindableProperty BorderColorProperty =
        BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ChoiceTile));

    public Color BorderColor
    {
        get { return (Color)GetValue(BorderColorProperty); }
        set { SetValue(BorderColorProperty, value); }
    }

    public static readonly BindableProperty SelectedBorderColorProperty =
        BindableProperty.Create(nameof(SelectedBorderColor), typeof(Color), typeof(ChoiceTile));

    public Color SelectedBorderColor
    {
        get { return (Color)GetValue(SelectedBorderColorProperty); }
        set { SetValue(SelectedBorderColorProperty, value); }
    }

    public static readonly BindableProperty IsSelectedProperty =
        BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(ChoiceTile), propertyChanged: OnIsSelectedPropertyChanged);

    public bool IsSelected
    {
        get { return (bool)GetValue(IsSelectedProperty); }
        set { SetValue(IsSelectedProperty, value); }
    }

    public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(ChoiceTile));

    public double FontSize
    {
        get { return (double)GetValue(FontSizeProperty); }
        set { SetValue(FontSizeProperty, value); }
    }

    public static readonly BindableProperty IsDescriptionEnabledProperty =
           BindableProperty.Create(nameof(IsDescriptionEnabled), typeof(bool), typeof(ChoiceTile), false, propertyChanged: OnIsDescriptionEnabledPropertyChanged);

    public bool IsDescriptionEnabled
    {
        get { return (bool)GetValue(IsDescriptionEnabledProperty); }
        set { SetValue(IsDescriptionEnabledProperty, value); }
    }

    public ICommand TileTappedCommand { get; }

    /// <summary>
    /// Changes are announced only through OnSelectionChanged, so setting this directly does not
    /// notify bindings.
    /// </summary>
    public Color CurrentColor { get; set; }

    public ControlTemplate SelectedTemplate { get; set; }

    public ChoiceTile()
    {
        // Defaults are set before InitializeComponent so CurrentColor starts as the unselected
        // color; if BorderColor is changed later, CurrentColor keeps the old value until
        // IsSelected changes.
        BorderColor = Microsoft.Maui.Graphics.Colors.LightGray;
        SelectedBorderColor = TalviBex.Model.Constants.Colors.AppThemeColor;
        CurrentColor = BorderColor;
        InitializeComponent();
        // The lookup runs after InitializeComponent because that call loads the view's Resources;
        // the tile starts with the template without description, matching the false default of
        // IsDescriptionEnabled.
        SelectedTemplate = (ControlTemplate)Resources["TextWithoutDescription"];
        OnPropertyChanged(nameof(SelectedTemplate));
    }

    private void OnSelectionChanged()
    {
        // For example, with default colors, IsSelected true gives the app theme color and false
        // gives light gray.
        CurrentColor = IsSelected ? SelectedBorderColor : BorderColor;
        OnPropertyChanged(nameof(CurrentColor));
    }

    private static void OnDisplayPropertyNamePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ChoiceTile? tile = (ChoiceTile)bindable;
        // A null name clears Text instead of falling back to the source's ToString, unlike
        // OnTileSourcePropertyChanged.
        if (newValue == null)
        {
            tile.Text = string.Empty;
            return;
        }

        if (tile.bindingInstance is null)
            return;
        Type type = tile.bindingInstance.GetType();
        // The name must match a public instance property of the source's type; otherwise
        // GetProperty returns null and the GetValue call throws. A null property value gives a
        // null Text.
        var propValue = type.GetProperty(newValue.ToString() ?? "").GetValue(tile.bindingInstance);
        tile.Text = propValue?.ToString();
    }

    private static void OnDescriptionPropertyNamePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // Same steps as the display-name handler, applied to Description.
        ChoiceTile? tile = (ChoiceTile)bindable;
        if (newValue == null)
        {
            tile.Description = string.Empty;
            return;
        }

        if (tile.bindingInstance is null)
            return;
        Type type = tile.bindingInstance.GetType();
        var propValue = type.GetProperty(newValue.ToString() ?? "").GetValue(tile.bindingInstance);
        tile.Description = propValue?.ToString();
    }


    private static void OnTileSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ChoiceTile? tile = (ChoiceTile)bindable;

        // Stored before the null check, so after a null source a later name change finds no
        // instance and does nothing.
        tile.bindingInstance = newValue;

        if (newValue is null)
        {
            // Only Text is cleared here; Description keeps its previous value.
            tile.Text = string.Empty;
            return;
        }

        // For example, a string source "Oak" with no display name shows "Oak"; with
        // DisplayPropertyName "Name" and a source whose Name is "Oak", it also shows "Oak" via
        // reflection.
        if (string.IsNullOrWhiteSpace(tile.DisplayPropertyName))
        {
            tile.Text = newValue.ToString(); 
        }
        else
        {
            Type type = newValue.GetType();
            var propValue = type.GetProperty(tile.DisplayPropertyName).GetValue(newValue);
            tile.Text = propValue?.ToString(); 
        }
        // Description is written only when a name is set, so without one it keeps whatever it held
        // before.
        if (!string.IsNullOrWhiteSpace(tile.DescriptionPropertyName))
        {
            Type type = newValue.GetType();
            var propValue = type.GetProperty(tile.DescriptionPropertyName).GetValue(newValue);
            tile.Description = propValue?.ToString();
        }
    }

    private static void OnIsSelectedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ChoiceTile? tile = (ChoiceTile)bindable;
        tile.OnSelectionChanged();
    }

    private static void OnIsDescriptionEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ChoiceTile? tile = (ChoiceTile)bindable;
        bool isEnabled = (bool)newValue;
        // True selects the "TextWithDescription" template and false selects
        // "TextWithoutDescription"; both keys must exist in the view's Resources.
        tile.SelectedTemplate = isEnabled ? (ControlTemplate)tile.Resources["TextWithDescription"] : (ControlTemplate)tile.Resources["TextWithoutDescription"];
        tile.OnPropertyChanged(nameof(tile.SelectedTemplate));
    }

}
