// Stands in for the phone's display and touch screen: prints the page on top as text, one line per element a person
// reads or touches, and turns typed commands into the touches (taps, typing, picking, toggling, drawing) the views would get.
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Maui.Controls.Internals;
using Popup = CommunityToolkit.Maui.Views.Popup;
using SfListView = Syncfusion.Maui.ListView.SfListView;
using SfPopup = Syncfusion.Maui.Popup.SfPopup;
using SfCalendar = Syncfusion.Maui.Calendar.SfCalendar;
using Syncfusion.Maui.PdfViewer;
using SfSignaturePad = Syncfusion.Maui.SignaturePad.SfSignaturePad;

namespace Device;

/// <summary>One element on the screen: what is printed, what it is matched by, what a touch does.</summary>
class Node
{
    public Element Element;
    public string Kind, Name, Text, Hint;
    public Action Tap;
    /// <summary>Typing into what is not an entry (a PDF text field).</summary>
    public Action<string> Set;
    public bool Printed = true;
    public string Line => $"{Kind}{(Name == null ? "" : " " + Name)}{(Hint == null ? "" : $" [{Hint}]")}: {Text}";
}

static class Screen
{
    static TextWriter output;
    static readonly ConditionalWeakTable<object, Dictionary<object, View>> itemViews = new();
    static Dictionary<string, string> glyphs;
    static VisualElement focused;

    public static void Init(TextWriter stdout) => output = stdout;

    public static void Print(string line)
    {
        lock (output) output.WriteLine(line);
    }

    public static void Error(Exception e) => Print($"[error] {e.GetBaseException().GetType().Name}: {e.GetBaseException().Message}");

    /// <summary>The modal page on top, else the current page of the app's navigation page.</summary>
    static Page TopPage()
    {
        var window = Application.Current?.Windows.FirstOrDefault();
        var page = window?.Navigation.ModalStack.LastOrDefault() ?? window?.Page;
        return page is NavigationPage navigation ? navigation.CurrentPage : page;
    }

    /// <summary>The screen as elements in tree order: page, toolbar, content, open popups.</summary>
    public static List<Node> Read()
    {
        var nodes = new List<Node>();
        var page = TopPage();
        if (page == null) return nodes;
        nodes.Add(new Node { Element = page, Kind = "page", Name = page.GetType().Name, Text = page.Title });
        foreach (var item in page.ToolbarItems)
            nodes.Add(new Node { Element = item, Kind = "toolbar", Text = Glyphs(item.Text) ?? Image(item.IconImageSource), Tap = Enabled(item.IsEnabled, () => ((IMenuItemController)item).Activate()) });
        Walk(page, nodes, null, null);
        // Open popups are drawn over the page.
        foreach (var popup in SfPopup.OpenPopups.Concat<Element>(Popup.OpenPopups).ToList())
        {
            nodes.Add(new Node { Element = popup, Kind = "popup", Name = popup.GetType().Name });
            Walk(popup, nodes, null, null);
        }
        return nodes;
    }

    public static string Render()
    {
        var text = new StringBuilder();
        foreach (var node in Read().Where(n => n.Printed)) text.AppendLine(node.Line);
        lock (Dialogs.Open)
            foreach (var dialog in Dialogs.Open) text.AppendLine(dialog.ToString());
        return text.ToString();
    }

    static void Walk(Element e, List<Node> nodes, Action tap, string outer)
    {
        if (e is VisualElement { IsVisible: false }) return;
        if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } gesture)
            tap = Enabled(view.IsEnabled, () => typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(gesture, [view, null]));
        var name = NameOf(e);
        Node Add(string kind, string text, Action own = null, string hint = null)
        {
            var node = new Node { Element = e, Kind = kind, Name = name, Text = text, Tap = own ?? tap, Hint = hint };
            nodes.Add(node);
            return node;
        }
        switch (e)
        {
            case Label l:
                if (Glyphs(l.FormattedText?.ToString() ?? l.Text) is { Length: > 0 } text) Add("label", text);
                break;
            case RefreshView { IsRefreshing: true }:
                Add("busy", "refreshing");
                break;
            case Button b:
                Add("button", Glyphs(b.Text) ?? Image(b.ImageSource), Enabled(b.IsEnabled, () => Press(b)));
                break;
            case InputView input:
                name = outer == null ? name : outer == "" ? null : outer;
                Add(input is Editor ? "editor" : "entry", input is Entry { IsPassword: true } ? new string('*', input.Text?.Length ?? 0) : input.Text,
                    () => Focus(input), input.Placeholder ?? HintOf(input));
                break;
            case CheckBox c:
                Add("checkbox", c.IsChecked ? "[x]" : "[ ]", Enabled(c.IsEnabled, () => c.IsChecked = !c.IsChecked));
                break;
            case Switch s:
                Add("switch", s.IsToggled ? "on" : "off", Enabled(s.IsEnabled, () => s.IsToggled = !s.IsToggled));
                break;
            case Picker p:
                Add("picker", $"{p.SelectedItem} {{{string.Join(" | ", p.Items)}}}", hint: p.Title);
                break;
            case SfCalendar c:
                Add("calendar", c.SelectedDate?.ToString("MM/dd/yyyy"));
                break;
            case SfSignaturePad pad:
                Add("signature", pad.Strokes.Count == 0 ? "empty" : $"{pad.Strokes.Count} strokes");
                break;
            case SfPdfViewer pdf:
                // The form's fields, each where a finger taps it (text fields are typed into).
                foreach (var field in pdf.FormFields)
                    nodes.Add(new Node
                    {
                        Element = pdf, Name = field.Name, Tap = () => pdf.TapFormField(field),
                        Kind = field switch { TextFormField => "pdf text", CheckboxFormField => "pdf checkbox", _ => "pdf signature" },
                        Text = field switch { TextFormField t => t.Text, CheckboxFormField c => c.IsChecked ? "[x]" : "[ ]", SignatureFormField { Signature: null } => "unsigned", _ => "signed" },
                        Set = field is TextFormField typed ? value => typed.Text = value : null,
                    });
                break;
            case Image i:
                Add("image", Image(i.Source));
                break;
            case ActivityIndicator a:
                if (a.IsRunning) Add("busy", "running");
                break;
            case ProgressBar pb:
                Add("progress", $"{pb.Progress:P0}");
                break;
            case WebView w:
                var tab = WebBrowser.Of(w);
                Add("web", tab.Address);
                Walk(tab.Document, nodes, tap, outer);
                break;
            case ItemsView list:
                Items(list, nodes, outer);
                if (list.ItemsSource?.Cast<object>().Any() != true && list.EmptyView is { } empty) Walk(new Label { Text = empty.ToString() }, nodes, tap, outer);
                return;
            case SfListView list:
                Items(list, nodes, tap, outer);
                return;
            case Microsoft.Maui.Controls.Maps.Map map:
                Maps.Read(map, nodes);
                return;
        }
        // A field inside an input control of its own XAML (TextEntry, NumericEntry) goes by the name the page gives the control.
        var inner = e is ContentView && NameScope.GetNameScope(e) != null && e.GetType().GetProperty("Placeholder") != null ? name ?? "" : outer;
        foreach (var child in ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>())
            Walk(child, nodes, tap, inner);
    }

    /// <summary>A list shows one line per item, made from its template with the item as binding context.</summary>
    static void Items(ItemsView list, List<Node> nodes, string outer)
    {
        var views = itemViews.GetOrCreateValue(list);
        foreach (var item in list.ItemsSource ?? Array.Empty<object>())
        {
            if (item == null) continue;
            if (!views.TryGetValue(item, out var view))
            {
                view = (View)list.ItemTemplate.CreateContent();
                view.BindingContext = item;
                view.Parent = list;
                views[item] = view;
            }
            var selected = list switch
            {
                SelectableItemsView { SelectionMode: SelectionMode.Single } s => Equals(s.SelectedItem, item),
                SelectableItemsView { SelectionMode: SelectionMode.Multiple } s => s.SelectedItems?.Contains(item) == true,
                _ => false,
            };
            Item(list, view, selected, () => Select(list, item), nodes, outer);
        }
    }

    static void Item(Element list, View view, bool selected, Action select, List<Node> nodes, string outer)
    {
        var node = new Node { Element = view, Kind = "item", Name = NameOf(list), Tap = Enabled(list is VisualElement { IsEnabled: true }, select) };
        nodes.Add(node);
        var first = nodes.Count;
        Walk(view, nodes, node.Tap, outer);
        var parts = nodes.Skip(first).ToList();
        foreach (var part in parts) part.Printed = false;
        node.Text = (selected ? "* " : "") + string.Join(" | ", parts.Where(p => p.Kind != "item" && !string.IsNullOrEmpty(p.Text + p.Hint))
            .Select(p => string.IsNullOrEmpty(p.Text) ? $"[{p.Hint}]" : p.Text));
    }

    /// <summary>The Syncfusion list lays out its own item views between its header and footer.</summary>
    static void Items(SfListView list, List<Node> nodes, Action tap, string outer)
    {
        foreach (var child in (list.Content as Layout)?.Children.OfType<View>() ?? [])
            if (list.ItemViews.Contains(child) && child.IsVisible)
                Item(list, child, list.SelectedItems.Contains(child.BindingContext), () => list.TapItem(child.BindingContext), nodes, outer);
            else
                Walk(child, nodes, tap, outer);
    }

    /// <summary>A tap on a list item selects it as the list's own selection does.</summary>
    static void Select(ItemsView list, object item)
    {
        switch (list)
        {
            case SelectableItemsView { SelectionMode: SelectionMode.Single } s:
                s.SelectedItem = item;
                break;
            case SelectableItemsView { SelectionMode: SelectionMode.Multiple } s:
                var selected = (s.SelectedItems ?? []).ToList();
                if (!selected.Remove(item)) selected.Add(item);
                // As the platform does: the bound list itself changes, so whoever bound it sees the choice.
                s.UpdateSelectedItems(selected);
                break;
        }
    }

    static Action Enabled(bool enabled, Action tap) => enabled ? tap : () => Print("[disabled]");

    static void Press(IButton button)
    {
        button.Pressed();
        button.Released();
        button.Clicked();
    }

    /// <summary>Touching a field gives it the focus, and takes it from the field that had it.</summary>
    static void Focus(VisualElement element)
    {
        if (focused == element) return;
        if (focused != null) ((IView)focused).IsFocused = false;
        focused = element;
        if (element != null) ((IView)element).IsFocused = true;
    }

    /// <summary>The x:Name (or field name) its page or control gives the element.</summary>
    static string NameOf(Element e)
    {
        for (var scope = e.Parent; scope != null; scope = scope.Parent)
            foreach (var field in Fields(scope.GetType()))
                if (ReferenceEquals(field.GetValue(scope), e))
                    return field.Name;
        // A control's own XAML may name its root (x:Name="this"); that is not the name its page gives it.
        return string.IsNullOrEmpty(e.StyleId) || NameScope.GetNameScope(e) != null ? null : e.StyleId;
    }

    static readonly Dictionary<Type, FieldInfo[]> fields = new();

    static FieldInfo[] Fields(Type type)
    {
        lock (fields)
        {
            if (!fields.TryGetValue(type, out var found))
                fields[type] = found = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                    .Where(f => typeof(Element).IsAssignableFrom(f.FieldType) && !f.Name.StartsWith('<')).ToArray();
            return found;
        }
    }

    /// <summary>The hint a wrapping input layout shows for a field (as Syncfusion's text input layout does).</summary>
    static string HintOf(Element e)
    {
        for (var up = e.Parent; up != null && up is not Page; up = up.Parent)
            if (up.GetType().GetProperty("Hint")?.GetValue(up) is string hint && hint != "") return hint;
            else if (up.GetType().GetProperty("Placeholder")?.GetValue(up) is string placeholder && placeholder != "") return placeholder;
        return null;
    }

    static string Image(ImageSource source) => source switch
    {
        FileImageSource f => f.File,
        UriImageSource u => u.Uri?.ToString(),
        FontImageSource f => Glyphs(f.Glyph),
        StreamImageSource => "stream",
        _ => null,
    };

    /// <summary>Icon-font characters are shown by their resource key (fa-ChevronDown) instead of the private-use character.</summary>
    static string Glyphs(string text)
    {
        if (string.IsNullOrEmpty(text) || !text.Any(c => c >= '\uE000' && c <= '\uF8FF')) return text;
        if (glyphs == null)
        {
            glyphs = new();
            void Collect(ResourceDictionary d)
            {
                foreach (var key in d.Keys) if (d.TryGetValue(key, out var value) && value is string s && s.Length <= 2) glyphs.TryAdd(s, key);
                foreach (var merged in d.MergedDictionaries) Collect(merged);
            }
            if (Application.Current != null) Collect(Application.Current.Resources);
        }
        var result = new StringBuilder();
        foreach (var c in text)
            result.Append(c >= '\uE000' && c <= '\uF8FF' ? "{" + (glyphs.GetValueOrDefault(c.ToString()) ?? $"U+{(int)c:X4}") + "}" : c.ToString());
        return result.ToString();
    }

    // ---- touches ----

    /// <summary>What a touch can reach: the newest popup when one is open, else the page.</summary>
    static List<Node> Touchable()
    {
        var nodes = Read();
        return nodes.Skip(Math.Max(0, nodes.FindLastIndex(n => n.Kind == "popup"))).ToList();
    }

    /// <summary>Finds what a person means by TEXT: exact text, x:Name, hint or "kind text" first, then text containing it.</summary>
    public static Node Find(IEnumerable<Node> nodes, string what)
    {
        var list = nodes.ToList();
        return list.FirstOrDefault(n => n.Text == what || n.Name == what || n.Hint == what || $"{n.Kind} {n.Text}" == what)
            ?? list.FirstOrDefault(n => $"{n.Kind} {n.Text}".Contains(what, StringComparison.OrdinalIgnoreCase)
                || n.Hint?.Contains(what, StringComparison.OrdinalIgnoreCase) == true);
    }

    public static string Tap(string what)
    {
        var node = Find(Touchable().Where(n => n.Tap != null), what);
        if (node == null) return $"no element: {what}";
        Focus(node.Element as InputView);
        node.Tap();
        return null;
    }

    /// <summary>Types into the field named by its x:Name, its placeholder or hint, or the label just above it.</summary>
    public static string Type(string rest)
    {
        var nodes = Touchable();
        var words = rest.Split(' ');
        // A calendar is given a date (MM/dd/yyyy) as a tap on that day selects it.
        if (words.Length == 2 && Find(nodes.Where(n => n.Element is SfCalendar), words[0])?.Element is SfCalendar calendar
            && DateTime.TryParseExact(words[1], "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
        {
            calendar.SelectedDate = day;
            return null;
        }
        for (int take = words.Length; take >= 1; take--)
        {
            var key = string.Join(' ', words.Take(take));
            var node = nodes.FirstOrDefault(n => (n.Element is InputView || n.Set != null) && (n.Name == key || n.Hint == key));
            if (node == null && nodes.FindIndex(n => n.Kind == "label" && n.Text == key) is var label and >= 0)
                node = nodes.Skip(label).FirstOrDefault(n => n.Element is InputView);
            if (node == null && take == 1)
                node = Find(nodes.Where(n => n.Element is InputView), key);
            if (node == null) continue;
            if (node.Set != null)
            {
                node.Set(string.Join(' ', words.Skip(take)));
                return null;
            }
            var input = (InputView)node.Element;
            Focus(input);
            input.Text = string.Join(' ', words.Skip(take));
            return null;
        }
        return $"no element: {words[0]}";
    }

    public static string Enter(string what)
    {
        var node = Find(Touchable().Where(n => n.Element is InputView), what);
        if (node == null) return $"no element: {what}";
        Focus((VisualElement)node.Element);
        switch (node.Element)
        {
            case Entry entry: ((IEntry)entry).Completed(); break;
            case Editor editor: ((IEditor)editor).Completed(); break;
        }
        return null;
    }

    /// <summary>Opens a picker (named by its x:Name or title) and chooses an item by its text.</summary>
    public static string Pick(string rest)
    {
        var nodes = Touchable().Where(n => n.Element is Picker).ToList();
        var words = rest.Split(' ');
        for (int take = 1; take < words.Length; take++)
        {
            if (Find(nodes, string.Join(' ', words.Take(take)))?.Element is not Picker picker) continue;
            var want = string.Join(' ', words.Skip(take));
            var index = picker.Items.IndexOf(want);
            if (index < 0) index = picker.Items.ToList().FindIndex(i => i?.Contains(want, StringComparison.OrdinalIgnoreCase) == true);
            if (index < 0) return $"no item: {want}";
            Focus(picker);
            picker.SelectedIndex = index;
            return null;
        }
        return $"no element: {words[0]}";
    }

    public static string Check(string what)
    {
        var nodes = Touchable();
        // A check box or switch is named by its x:Name or by the label beside it (after a check box, before a switch).
        var boxes = nodes.Where(n => n.Element is CheckBox or Switch).Select(n =>
        {
            var at = nodes.IndexOf(n);
            var label = (n.Element is CheckBox ? new[] { at + 1, at - 1 } : [at - 1, at + 1]).Where(i => i >= 0 && i < nodes.Count).Select(i => nodes[i])
                .FirstOrDefault(x => x.Kind == "label" && x.Element.Parent == n.Element.Parent);
            return new Node { Element = n.Element, Name = n.Name, Text = label?.Text, Tap = n.Tap };
        }).Concat(nodes.Where(n => n.Kind == "pdf checkbox"));
        var node = Find(boxes, what);
        if (node == null) return $"no element: {what}";
        node.Tap();
        return null;
    }

    /// <summary>A finger drawn across a signature pad through the points (X,Y in the pad), then lifted.</summary>
    public static string Draw(string rest)
    {
        var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length < 2) return "usage: draw NAME X,Y X,Y …";
        if (Find(Touchable().Where(n => n.Element is SfSignaturePad), words[0])?.Element is not SfSignaturePad pad) return $"no element: {words[0]}";
        var points = words.Skip(1).Select(w => w.Split(',')).Select(xy => new PointF(
            float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture)));
        pad.AddStroke(points.ToList());
        return null;
    }

    public static string Refresh()
    {
        var refresh = Descendants(TopPage()).OfType<RefreshView>().FirstOrDefault(r => r.IsVisible && r.IsEnabled);
        if (refresh == null) return "no element: refresh";
        refresh.IsRefreshing = true;
        return null;
    }

    static IEnumerable<Element> Descendants(Element e) =>
        e == null ? [] : ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>().SelectMany(c => Descendants(c).Prepend(c));

    /// <summary>The back key: closes a dialog, then a popup, then the modal page, else the page handles it.</summary>
    public static void Back()
    {
        if (Dialogs.Cancel()) return;
        if (Popup.OpenPopups.LastOrDefault() is { } popup)
        {
            popup.OnDismissedByTappingOutsideOfPopup();
            return;
        }
        if (SfPopup.OpenPopups.LastOrDefault() is { } sfPopup)
        {
            sfPopup.IsOpen = false;
            return;
        }
        var window = Application.Current.Windows[0];
        var modal = window.Navigation.ModalStack.LastOrDefault();
        if (modal != null)
        {
            if (!modal.SendBackButtonPressed()) window.Navigation.PopModalAsync();
            return;
        }
        if (!window.Page.SendBackButtonPressed()) Print("[home] the app went to the background");
    }
}
