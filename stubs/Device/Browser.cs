// Stands in for Android's web view behind MAUI's WebView: loads its source URL over HTTP (or takes its HTML), shows
// the page's text, form fields and buttons as views the screen prints and touches, submits a form as a browser
// does (a plain form post, following redirects), and raises the WebView's Navigating and Navigated events for each load.
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Device;

class WebBrowser
{
    static readonly ConditionalWeakTable<WebView, WebBrowser> tabs = new();
    static readonly HttpClient http = new(new HttpClientHandler { AllowAutoRedirect = false });
    static readonly Regex tokens = new(@"<!--.*?-->|<![^>]*>|<(/?)([a-zA-Z0-9]+)((?:[^>""']|""[^""]*""|'[^']*')*)>|([^<]+)", RegexOptions.Singleline);
    static readonly Regex attributes = new(@"([^\s=/]+)(?:\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+)))?");
    static readonly HashSet<string> blocks = ["p", "div", "br", "h1", "h2", "h3", "h4", "h5", "h6", "li", "tr", "table", "ul", "ol", "form", "label", "section", "hr"];

    WebView view;
    object source;
    string url;

    /// <summary>The address of the page shown (after form posts and redirects).</summary>
    public string Address { get; private set; }

    /// <summary>The page as views: a label a line of text, an entry a field, a button a submit button.</summary>
    public VerticalStackLayout Document { get; private set; } = new();

    /// <summary>The browser of a WebView; a new or changed URL is loaded as the platform view loads it, an HTML source is shown as it is.</summary>
    public static WebBrowser Of(WebView view)
    {
        var tab = tabs.GetValue(view, v => new WebBrowser { view = v });
        var url = (view.Source as UrlWebViewSource)?.Url;
        if (!ReferenceEquals(view.Source, tab.source) || url != tab.url)
        {
            (tab.source, tab.url, tab.Address) = (view.Source, url, url);
            if (view.Source is HtmlWebViewSource page) tab.Show(null, page.Html);
            else if (Uri.TryCreate(url, UriKind.Absolute, out var uri)) tab.Load(HttpMethod.Get, uri, null);
        }
        return tab;
    }

    /// <summary>Goes to an address in the background; each hop raises Navigating (which may cancel it), the page loaded raises Navigated.</summary>
    void Load(HttpMethod method, Uri uri, HttpContent body)
    {
        Interlocked.Increment(ref DeviceDispatcher.Pending);
        Task.Run(async () =>
        {
            try
            {
                for (int hop = 0; hop < 10; hop++)
                {
                    var go = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, view.Source, uri.AbsoluteUri);
                    view.Dispatcher.Dispatch(() => ((IWebViewController)view).SendNavigating(go));
                    if (go.Cancel) return;
                    string html;
                    var result = WebNavigationResult.Success;
                    try
                    {
                        if (!Essentials.Network.On) throw new HttpRequestException("net::ERR_INTERNET_DISCONNECTED");
                        using var response = await http.SendAsync(new HttpRequestMessage(method, uri) { Content = body });
                        if ((int)response.StatusCode is >= 300 and < 400 && response.Headers.Location is { } next)
                        {
                            (uri, method, body) = (new Uri(uri, next), HttpMethod.Get, null);
                            continue;
                        }
                        html = await response.Content.ReadAsStringAsync();
                    }
                    catch (HttpRequestException e)
                    {
                        (html, result) = ($"<p>Webpage not available</p><p>{WebUtility.HtmlEncode(e.Message)}</p>", WebNavigationResult.Failure);
                    }
                    view.Dispatcher.Dispatch(() =>
                    {
                        Show(uri.AbsoluteUri, html);
                        ((IWebViewController)view).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, view.Source, uri.AbsoluteUri, result));
                    });
                    return;
                }
            }
            finally
            {
                Interlocked.Decrement(ref DeviceDispatcher.Pending);
            }
        });
    }

    static string Collapse(StringBuilder text) => Regex.Replace(text.ToString(), @"\s+", " ").Trim();

    /// <summary>Lays the page out as views: text runs up to a block tag make a line, table cells are joined by " | ".</summary>
    void Show(string address, string html)
    {
        Address = address;
        var document = new VerticalStackLayout { Parent = view };
        var line = new StringBuilder();
        string skip = null, form = null, buttonName = null, buttonValue = null;
        bool noValidate = false;
        var fields = new List<(string Name, Func<string> Value)>();
        StringBuilder inline = null;

        void Flush()
        {
            var text = Collapse(line).Trim(' ', '|');
            if (text != "") document.Add(new Label { Text = text });
            line.Clear();
        }

        foreach (Match m in tokens.Matches(html ?? ""))
        {
            var tag = m.Groups[2].Value.ToLowerInvariant();
            bool closing = m.Groups[1].Value == "/";
            if (skip != null)
            {
                if (closing && tag == skip) skip = null;
                continue;
            }
            if (m.Groups[4].Success)
            {
                (inline ?? line).Append(WebUtility.HtmlDecode(m.Groups[4].Value));
                continue;
            }
            if (tag == "") continue;
            var attrs = attributes.Matches(m.Groups[3].Value).DistinctBy(a => a.Groups[1].Value.ToLowerInvariant()).ToDictionary(a => a.Groups[1].Value.ToLowerInvariant(),
                a => WebUtility.HtmlDecode(a.Groups[2].Success ? a.Groups[2].Value : a.Groups[3].Success ? a.Groups[3].Value : a.Groups[4].Value), StringComparer.Ordinal);
            string Attr(string name) => attrs.TryGetValue(name, out var v) ? v : null;
            if (!closing && tag is "script" or "style" or "head" or "select" or "textarea") skip = tag;
            else if (blocks.Contains(tag)) Flush();
            if (tag is "td" or "th" && !closing) line.Append(" | ");
            else if (tag == "form" && !closing)
            {
                form = new Uri(new Uri(address), Attr("action") ?? "").ToString();
                fields = new();
            }
            else if (tag == "input")
            {
                var name = Attr("name");
                if (Attr("type") == "hidden")
                {
                    var value = Attr("value") ?? "";
                    if (name != null) fields.Add((name, () => value));
                }
                else
                {
                    var label = Collapse(line);
                    line.Clear();
                    var entry = new Entry { StyleId = name, Placeholder = label != "" ? label : Attr("placeholder") ?? name, Text = Attr("value") };
                    if (attrs.ContainsKey("required")) entry.ClassId = "required";
                    document.Add(entry);
                    if (name != null) fields.Add((name, () => entry.Text ?? ""));
                }
            }
            else if (tag == "button" && !closing)
            {
                Flush();
                inline = new StringBuilder();
                (buttonName, buttonValue, noValidate) = (Attr("name"), Attr("value") ?? "", attrs.ContainsKey("formnovalidate"));
            }
            else if (tag == "button" && inline != null)
            {
                document.Add(SubmitButton(Collapse(inline), buttonName, buttonValue, noValidate, form, fields));
                inline = null;
            }
        }
        Flush();
        Document = document;
    }

    /// <summary>A submit button: posts the form's fields with its own name and value, after the browser's check of required fields.</summary>
    Button SubmitButton(string text, string name, string value, bool noValidate, string form, List<(string Name, Func<string> Value)> fields)
    {
        var button = new Button { Text = text };
        button.Clicked += (_, _) =>
        {
            if (form == null) return;
            var missing = noValidate ? null : Document.OfType<Entry>().FirstOrDefault(e => e.ClassId == "required" && string.IsNullOrWhiteSpace(e.Text));
            if (missing != null)
            {
                Screen.Print($"[web] Please fill out this field: {missing.Placeholder}");
                return;
            }
            var values = fields.Select(f => new KeyValuePair<string, string>(f.Name, f.Value())).ToList();
            if (name != null) values.Add(new(name, value ?? ""));
            Load(HttpMethod.Post, new Uri(form), new FormUrlEncodedContent(values));
        };
        return button;
    }
}
