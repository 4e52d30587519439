// Stands in for Microsoft.Maui.Maps.Handlers of .NET MAUI Maps on Android: the map's handler over a Google MapView.
using Android.Gms.Maps;
using Microsoft.Maui.Handlers;
using Map = Microsoft.Maui.Controls.Maps.Map;

namespace Microsoft.Maui.Maps.Handlers
{
    public class MapHandler : ViewHandler<Map, MapView>
    {
        public static IPropertyMapper<Map, MapHandler> Mapper = new PropertyMapper<Map, MapHandler>(ViewMapper);

        public MapHandler() : base(Mapper)
        {
        }

        public MapHandler(IPropertyMapper mapper) : base(mapper ?? Mapper)
        {
        }

        protected override MapView CreatePlatformView() => new(Android.App.Application.Context);

        protected override void ConnectHandler(MapView platformView)
        {
            base.ConnectHandler(platformView);
            platformView.GetMapAsync(new MapReadyCallback(this));
        }

        // A tap on the map away from markers is the Map's MapClicked.
        class MapReadyCallback : Java.Lang.Object, IOnMapReadyCallback
        {
            readonly MapHandler handler;

            public MapReadyCallback(MapHandler handler) => this.handler = handler;

            public void OnMapReady(GoogleMap googleMap) =>
                googleMap.MapClick += (sender, e) => handler.VirtualView?.SendMapClicked(new Location(e.Point.Latitude, e.Point.Longitude));
        }
    }
}
