/*
 * Wraps a tile-based choice list in a ContentView and exposes its settings as bindable properties.
 * Consumers set items, layout, display property names and selection mode here. The control
 * re-raises selection changes from its inner content as its own SelectionChanged event.
 */
using System.Collections;
using TalviBex.Utils;

namespace TalviBex.CustomControls;

public partial class ChoiceTileGroup : ContentView
{
	public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(ChoiceTileGroup), null, BindingMode.OneWay);

	/// <summary>
	/// TwoWay binding lets a selection made inside the control flow back to the bound source, not
	/// only from source to control.
	/// </summary>
	public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ChoiceTileGroup), null, BindingMode.TwoWay);

	/// <summary>
	/// Also TwoWay, so a bound list is updated when the multi-selection changes; the property holds
	/// an IList&lt;object&gt;, so a bound list of another element type will not cast.
	/// </summary>
	public static readonly BindableProperty SelectedItemsProperty = BindableProperty.Create(nameof(SelectedItems), typeof(IList<object>), typeof(ChoiceTileGroup), null, BindingMode.TwoWay);

	public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChoiceTileGroup), null, BindingMode.OneWay);

	/// <summary>
	/// The default of 1 gives a single-column layout when no value is bound.
	/// </summary>
	public static readonly BindableProperty ColumnsProperty = BindableProperty.Create(nameof(Columns), typeof(int), typeof(ChoiceTileGroup), 1, BindingMode.OneWay);

	public static readonly BindableProperty DisplayPropertyNameProperty = BindableProperty.Create(nameof(DisplayPropertyName), typeof(string), typeof(ChoiceTileGroup), null, BindingMode.OneWay);

	public static readonly BindableProperty DescriptionPropertyNameProperty = BindableProperty.Create(nameof(DescriptionPropertyName), typeof(string), typeof(ChoiceTileGroup), null, BindingMode.OneWay);

	public static readonly BindableProperty SelectionColorProperty = BindableProperty.Create(nameof(SelectionColor), typeof(Color), typeof(ChoiceTileGroup), null, BindingMode.OneWay);

	/// <summary>
	/// The default of 0 applies until a caller sets a height.
	/// </summary>
	public static readonly BindableProperty ItemHeightProperty = BindableProperty.Create(nameof(ItemHeight), typeof(double), typeof(ChoiceTileGroup), 0d, BindingMode.OneWay);

	/// <summary>
	/// The default is chosen once, when the type is initialized: 18 if DeviceHelper.IsMobile is
	/// true, 20 otherwise, so a later change to that flag does not alter it.
	/// </summary>
	public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(ChoiceTileGroup), DeviceHelper.IsMobile ? 18d : 20d, BindingMode.OneWay);

	public static readonly BindableProperty IsDescriptionEnabledProperty = BindableProperty.Create(nameof(IsDescriptionEnabled), typeof(bool), typeof(ChoiceTileGroup), false, BindingMode.OneWay);

	public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }

	public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

	public IList<object> SelectedItems { get => (IList<object>)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }

	public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

	public int Columns { get => (int)GetValue(ColumnsProperty); set => SetValue(ColumnsProperty, value); }

	public string DisplayPropertyName { get => (string)GetValue(DisplayPropertyNameProperty); set => SetValue(DisplayPropertyNameProperty, value); }

	public string DescriptionPropertyName { get => (string)GetValue(DescriptionPropertyNameProperty); set => SetValue(DescriptionPropertyNameProperty, value); }

	public Color SelectionColor { get => (Color)GetValue(SelectionColorProperty); set => SetValue(SelectionColorProperty, value); }

	public double ItemHeight { get => (double)GetValue(ItemHeightProperty); set => SetValue(ItemHeightProperty, value); }

	public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

	public bool IsDescriptionEnabled { get => (bool)GetValue(IsDescriptionEnabledProperty); set => SetValue(IsDescriptionEnabledProperty, value); }

	/// <summary>
	/// Subscribers receive the arguments of the inner selection change unchanged.
	/// </summary>
	public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

	public ChoiceTileGroup()
	{
		// These values are set before InitializeComponent builds the content; a consumer's later
		// assignments or bindings replace them.
		SelectionMode = SelectionMode.None;
		Columns = 1;
		InitializeComponent();
	}

	/// <summary>
	/// The original sender is passed on, so handlers see the inner element as sender rather than
	/// this ChoiceTileGroup.
	/// </summary>
	private void TileGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		// Handle the event and invoke the user event with the same parameters
		SelectionChanged?.Invoke(sender, e);
	}
}
