// Stand-in for Syncfusion.Maui.ListView.Helpers (imported by src/Controls/CheckListView.cs): turns a template into the
// view that the list shows.
using Microsoft.Maui.Controls;

namespace Syncfusion.Maui.ListView.Helpers;

internal static class Templates
{
    /// <summary>Picks the template for the item (DataTemplateSelector) and creates its view; a ViewCell gives its View.</summary>
    public static View Create(DataTemplate template, object item, BindableObject container)
    {
        if (template is DataTemplateSelector selector)
            template = selector.SelectTemplate(item, container);
        var content = template.CreateContent();
        return content is ViewCell cell ? cell.View : (View)content;
    }
}
