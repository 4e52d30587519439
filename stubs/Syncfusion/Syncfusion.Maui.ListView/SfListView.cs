// Stand-in for Syncfusion.Maui.ListView's SfListView: lays out the header, one view per item of ItemsSource (from
// ItemTemplate, the item as BindingContext) and the footer as real children, and keeps the selection. A phone's touch on
// an item is TapItem(item).
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.ListView.Helpers;

namespace Syncfusion.Maui.ListView;

public enum SelectionMode { None, Single, Multiple }

public enum AutoFitMode { DynamicHeight }

public class ItemSelectionChangedEventArgs : EventArgs
{
    public IList<object> AddedItems { get; } = new List<object>();
}

public class ListViewLoadedEventArgs : EventArgs
{
}

public class SfListView : ContentView
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), propertyChanged: OnItemsSourceChanged);
    public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), propertyChanged: OnLayoutChanged);
    public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(SfListView), propertyChanged: OnLayoutChanged);
    public static readonly BindableProperty FooterTemplateProperty = BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(SfListView), propertyChanged: OnLayoutChanged);
    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay, propertyChanged: OnSelectedItemChanged);
    public static readonly BindableProperty SelectionBackgroundProperty = BindableProperty.Create(nameof(SelectionBackground), typeof(Brush), typeof(SfListView));

    readonly VerticalStackLayout stack = new();
    readonly List<View> itemViews = new();
    INotifyCollectionChanged observed;
    bool syncing;

    public SfListView()
    {
        SelectedItems.CollectionChanged += OnSelectedItemsChanged;
        Content = stack;
    }

    public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
    public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
    public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
    public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    public ObservableCollection<object> SelectedItems { get; } = new();
    public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;
    public Brush SelectionBackground { get => (Brush)GetValue(SelectionBackgroundProperty); set => SetValue(SelectionBackgroundProperty, value); }
    public double ItemSize { get; set; }
    public Thickness ItemSpacing { get; set; }
    public AutoFitMode AutoFitMode { get; set; }
    public bool IsStickyHeader { get; set; }
    public bool IsStickyFooter { get; set; }
    public double FooterSize { get; set; }
    public bool CanMaintainScrollPosition { get; set; }

    /// <summary>The views made for the items, in ItemsSource order; each has its item as BindingContext.</summary>
    public IReadOnlyList<View> ItemViews => itemViews;

    /// <summary>A touch on the item's view: selects it (or, in Multiple mode, toggles it) as SelectionMode allows.</summary>
    public void TapItem(object item)
    {
        if (SelectionMode == SelectionMode.None)
            return;
        bool selected = SelectedItems.Contains(item);
        if (SelectionMode == SelectionMode.Single && selected)
            return;
        syncing = true;
        if (selected)
        {
            SelectedItems.Remove(item);
            SelectedItem = SelectedItems.LastOrDefault();
        }
        else
        {
            if (SelectionMode == SelectionMode.Single)
                SelectedItems.Clear();
            SelectedItems.Add(item);
            SelectedItem = item;
        }
        syncing = false;
    }

    /// <summary>The console phone lays out every item in full, so each item is always in view.</summary>
    public void BringIntoView(object item, bool disableAnimation)
    {
    }

    /// <summary>This stand-in groups no items, so there are no groups to expand or collapse.</summary>
    public void ExpandAll()
    {
    }

    public void CollapseAll()
    {
    }

    static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var list = (SfListView)bindable;
        if (list.observed != null)
            list.observed.CollectionChanged -= list.OnCollectionChanged;
        list.observed = newValue as INotifyCollectionChanged;
        if (list.observed != null)
            list.observed.CollectionChanged += list.OnCollectionChanged;
        list.Build();
    }

    static void OnLayoutChanged(BindableObject bindable, object oldValue, object newValue) => ((SfListView)bindable).Build();

    void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Build();

    void Build()
    {
        stack.Children.Clear();
        itemViews.Clear();
        if (HeaderTemplate != null)
            stack.Children.Add(Templates.Create(HeaderTemplate, BindingContext, this));
        foreach (var item in ItemsSource ?? Array.Empty<object>())
        {
            var view = ItemTemplate == null ? new Label { Text = item?.ToString() } : Templates.Create(ItemTemplate, item, this);
            view.BindingContext = item;
            itemViews.Add(view);
            stack.Children.Add(view);
        }
        if (FooterTemplate != null)
            stack.Children.Add(Templates.Create(FooterTemplate, BindingContext, this));
    }

    static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var list = (SfListView)bindable;
        if (list.syncing)
            return;
        list.syncing = true;
        if (list.SelectionMode != SelectionMode.Multiple)
            list.SelectedItems.Clear();
        if (newValue != null && !list.SelectedItems.Contains(newValue))
            list.SelectedItems.Add(newValue);
        list.syncing = false;
    }

    void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (syncing || SelectedItem == null || SelectedItems.Contains(SelectedItem))
            return;
        syncing = true;
        SelectedItem = SelectedItems.LastOrDefault();
        syncing = false;
    }
}
