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

    static string At(double latitude, double longitude) => $"{latitude:0.0000},{longitude:0.0000}";

    public static void Read(Map map, List<Node> nodes)
    {
        if (map.Handler == null)
        {
            var handler = DeviceHandler.Context.Handlers.GetHandler(map.GetType());
            handler.SetMauiContext(DeviceHandler.Context);
            map.Handler = (IViewHandler)handler;
        }
        var ready = new Ready();
        ((MapView)map.Handler.PlatformView).GetMapAsync(ready);
        var google = ready.Map;
        var center = map.VisibleRegion.Center;
        nodes.Add(new Node
        {
            Element = map, Kind = "map", Name = map.StyleId, Text = $"{At(center.Latitude, center.Longitude)} radius {map.VisibleRegion.Radius.Miles:0.00} mi",
            Tap = () => google.ClickMap(new(center.Latitude, center.Longitude)),
        });
        if (map.IsShowingUser)
            nodes.Add(new Node { Element = map, Kind = "you", Text = At(Essentials.Gps.Position.Latitude, Essentials.Gps.Position.Longitude) });
        foreach (var marker in google.Markers)
        {
            var text = $"{marker.Title}{(string.IsNullOrEmpty(marker.Snippet) ? "" : $" ({marker.Snippet})")}";
            nodes.Add(new Node
            {
                Element = map, Kind = "pin", Text = marker.Title, Tap = () => google.ClickMarker(marker),
                Hint = $"{At(marker.Position.Latitude, marker.Position.Longitude)} hue {marker.Icon.Hue:0}",
            });
            if (marker.IsInfoWindowShown)
                nodes.Add(new Node { Element = map, Kind = "infowindow", Text = text, Tap = () => google.ClickInfoWindow(marker) });
        }
    }
}
