// Stands in for the Google map on the phone's screen: connects a Map to its registered handler, as the platform does
// when the map is shown, prints the markers drawn on the Google map (and the phone's position where the map shows the
// user) and passes taps on markers, info windows and the map.
using Android.Gms.Maps;
using Map = Microsoft.Maui.Controls.Maps.Map;

namespace Device;

static class Maps
{
    class Ready : IOnMapReadyCallback
    {
        public GoogleMap Map;
        public void OnMapReady(GoogleMap googleMap) => Map = googleMap;
    }

    public static bool Read(Element e, List<Node> nodes)
    {
        if (e is not Map map) return false;
        if (map.Handler == null)
        {
            var handler = DeviceHandler.Context.Handlers.GetHandler(map.GetType());
            handler.SetMauiContext(DeviceHandler.Context);
            map.Handler = (IViewHandler)handler;
        }
        var ready = new Ready();
        (map.Handler.PlatformView as MapView)?.GetMapAsync(ready);
        var google = ready.Map;
        var region = map.VisibleRegion;
        nodes.Add(new Node
        {
            Element = map, Kind = "map", Name = map.StyleId,
            Text = region == null ? "" : $"{region.Center.Latitude:0.0000},{region.Center.Longitude:0.0000} radius {region.Radius.Miles:0.00} mi",
            Tap = () => google?.ClickMap(new(region.Center.Latitude, region.Center.Longitude)),
        });
        if (map.IsShowingUser)
            nodes.Add(new Node { Element = map, Kind = "you", Text = $"{Essentials.Gps.Position.Latitude:0.0000},{Essentials.Gps.Position.Longitude:0.0000}" });
        if (google == null) return true;
        foreach (var marker in google.Markers)
        {
            var text = $"{marker.Title}{(string.IsNullOrEmpty(marker.Snippet) ? "" : $" ({marker.Snippet})")}";
            nodes.Add(new Node
            {
                Element = map, Kind = "pin", Text = marker.Title, Tap = () => google.ClickMarker(marker),
                Hint = $"{marker.Position.Latitude:0.0000},{marker.Position.Longitude:0.0000} hue {marker.Icon.Hue:0}",
            });
            if (marker.IsInfoWindowShown)
                nodes.Add(new Node { Element = map, Kind = "infowindow", Text = text, Tap = () => google.ClickInfoWindow(marker) });
        }
        return true;
    }
}
