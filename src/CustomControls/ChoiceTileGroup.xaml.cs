namespace TalviBex.CustomControls;

public partial class ChoiceTileGroup : global::Microsoft.Maui.Controls.ContentView
{
	public static readonly global::Microsoft.Maui.Controls.BindableProperty SelectionModeProperty = global::Microsoft.Maui.Controls.BindableProperty.Create(nameof(SelectionMode), typeof(global::Microsoft.Maui.Controls.SelectionMode), typeof(ChoiceTileGroup), null, global::Microsoft.Maui.Controls.BindingMode.OneWay);

	/// <summary>
	/// TwoWay so that a tile tapped in Single mode is written back to the bound source.
	/// </summary>
	public static readonly global::Microsoft.Maui.Controls.BindableProperty SelectedItemProperty = global::Microsoft.Maui.Controls.BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ChoiceTileGroup), null, global::Microsoft.Maui.Controls.BindingMode.TwoWay);

	/// <summary>
	/// This is used in Multiple mode. TwoWay lets the inner CollectionView and the bound list stay
	/// in step.
	/// </summary>
	public static readonly global::Microsoft.Maui.Controls.BindableProperty SelectedItemsProperty = global::Microsoft.Maui.Controls.BindableProperty.Create(nameof(SelectedItems), typeof(global::System.Collections.Generic.IList<object>), typeof(ChoiceTileGroup), null, global::Microsoft.Maui.Controls.BindingMode.TwoWay);

	/// <summary>
	/// Each item becomes the TileSource of one tile, shown in order, filling rows left to right
	/// across Columns.
	/// </summary>
	public static readonly global::Microsoft.Maui.Controls.BindableProperty ItemsSourceProperty = global::Microsoft.Maui.Controls.BindableProperty.Create(nameof(ItemsSource), typeof(global::System.Collections.IEnumerable), typeof(ChoiceTileGroup), null, global::Microsoft.Maui.Controls.BindingMode.OneWay);

	public static readonly global::Microsoft.Maui.Controls.BindableProperty ColumnsProperty = global::Microsoft.Maui.Controls.BindableProperty.Create(nameof(Columns), typeof(int), typeof(ChoiceTileGroup), 1, global::Microsoft.Maui.Controls.BindingMode.OneWay);

	public static readonly global::Microsoft.Maui.Controls.BindableProperty DisplayPropertyNameProperty = global::Microsoft.Maui.Controls.BindableProperty.Create(nameof(DisplayPropertyName), typeof(string), typeof(ChoiceTileGroup), null, global::Microsoft.Maui.Controls.BindingMode.OneWay);

	public static readonly global::Microsoft.Maui.Controls.BindableProperty DescriptionPropertyNameProperty = global::Microsoft.Maui.Controls.BindableProperty.Create(nameof(DescriptionPropertyName), typeof(string), typeof(ChoiceTileGroup), null, global::Microsoft.Maui.Controls.BindingMode.OneWay);

	public static readonly global::Microsoft.Maui.Controls.BindableProperty SelectionColorProperty = global::Microsoft.Maui.Controls.BindableProperty.Create(nameof(SelectionColor), typeof(global::Microsoft.Maui.Graphics.Color), typeof(ChoiceTileGroup), null, global::Microsoft.Maui.Controls.BindingMode.OneWay);

	/// <summary>
	/// This becomes each tile's minimum height. The default of 0 sets no minimum, so tiles size to
	/// their content.
	/// </summary>
	public static readonly global::Microsoft.Maui.Controls.BindableProperty ItemHeightProperty = global::Microsoft.Maui.Controls.BindableProperty.Create(nameof(ItemHeight), typeof(double), typeof(ChoiceTileGroup), 0d, global::Microsoft.Maui.Controls.BindingMode.OneWay);

	/// <summary>
	/// This default is worked out once, when the type is first loaded: 18 on mobile, otherwise 20.
	/// </summary>
	public static readonly global::Microsoft.Maui.Controls.BindableProperty FontSizeProperty = global::Microsoft.Maui.Controls.BindableProperty.Create(nameof(FontSize), typeof(double), typeof(ChoiceTileGroup), global::TalviBex.Utils.DeviceHelper.IsMobile ? 18d : 20d, global::Microsoft.Maui.Controls.BindingMode.OneWay);

	public static readonly global::Microsoft.Maui.Controls.BindableProperty IsDescriptionEnabledProperty = global::Microsoft.Maui.Controls.BindableProperty.Create(nameof(IsDescriptionEnabled), typeof(bool), typeof(ChoiceTileGroup), false, global::Microsoft.Maui.Controls.BindingMode.OneWay);

	public global::Microsoft.Maui.Controls.SelectionMode SelectionMode { get => (global::Microsoft.Maui.Controls.SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }

	public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

	public global::System.Collections.Generic.IList<object> SelectedItems { get => (global::System.Collections.Generic.IList<object>)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }

	public global::System.Collections.IEnumerable ItemsSource { get => (global::System.Collections.IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

	public int Columns { get => (int)GetValue(ColumnsProperty); set => SetValue(ColumnsProperty, value); }

	public string DisplayPropertyName { get => (string)GetValue(DisplayPropertyNameProperty); set => SetValue(DisplayPropertyNameProperty, value); }

	public string DescriptionPropertyName { get => (string)GetValue(DescriptionPropertyNameProperty); set => SetValue(DescriptionPropertyNameProperty, value); }

	public global::Microsoft.Maui.Graphics.Color SelectionColor { get => (global::Microsoft.Maui.Graphics.Color)GetValue(SelectionColorProperty); set => SetValue(SelectionColorProperty, value); }

	public double ItemHeight { get => (double)GetValue(ItemHeightProperty); set => SetValue(ItemHeightProperty, value); }

	public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

	public bool IsDescriptionEnabled { get => (bool)GetValue(IsDescriptionEnabledProperty); set => SetValue(IsDescriptionEnabledProperty, value); }

	public event global::System.EventHandler<global::Microsoft.Maui.Controls.SelectionChangedEventArgs> SelectionChanged;

	public ChoiceTileGroup()
	{
		// These values are set before InitializeComponent so the XAML bindings read them when they
		// are first created.
		SelectionMode = global::Microsoft.Maui.Controls.SelectionMode.None;
		// Columns feeds the grid Span, which must be at least 1. Zero or a negative value is not
		// accepted by the layout.
		Columns = 1;
		InitializeComponent();
	}

	/// <summary>
	/// The sender passed on is the inner CollectionView, not this control, so subscribers should
	/// not cast it to ChoiceTileGroup.
	/// </summary>
	private void TileGroup_SelectionChanged(object sender, global::Microsoft.Maui.Controls.SelectionChangedEventArgs e)
	{
		// Handle the event and invoke the user event with the same parameters
		SelectionChanged?.Invoke(sender, e);
	}
}
