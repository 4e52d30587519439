// Stands in for Google Play Services Maps (Xamarin.GooglePlayServices.Maps): the map view, the map with its
// markers and the taps a user makes on it.
using Android.Content;
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class MapView : Android.Views.View
    {
        readonly GoogleMap map = new();

        public MapView(Context context) : base(context)
        {
        }

        /// <summary>
        /// Here the callback runs at once, before GetMapAsync returns. On a real MapView, the
        /// callback runs later on the main thread, once the map is ready.
        /// </summary>
        public void GetMapAsync(IOnMapReadyCallback callback) => callback.OnMapReady(map);
    }

    public class GoogleMap : Java.Lang.Object
    {
        readonly List<Marker> markers = new();

        public IReadOnlyList<Marker> Markers => markers;

        // The marker whose info window is open; a map shows one info window at a time.
        internal Marker InfoWindowMarker;

        public event EventHandler<MarkerClickEventArgs> MarkerClick;
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;
        public event EventHandler<MapClickEventArgs> MapClick;

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, options);
            markers.Add(marker);
            return marker;
        }

        // A user's taps: on a marker, on the open info window of a marker, on the map away from markers.
        public void ClickMarker(Marker marker) => MarkerClick?.Invoke(this, new MarkerClickEventArgs(marker));

        public void ClickInfoWindow(Marker marker) => InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(marker));

        /// <summary>
        /// A tap on the map closes the open info window, as it does on a real map by default.
        /// Marker taps here leave it as it is.
        /// </summary>
        public void ClickMap(LatLng point)
        {
            InfoWindowMarker = null;
            MapClick?.Invoke(this, new MapClickEventArgs(point));
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(Marker marker) => Marker = marker;
            public Marker Marker { get; }
        }

        public class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker) => Marker = marker;
            public Marker Marker { get; }
        }

        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng point) => Point = point;
            public LatLng Point { get; }
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(float hue) => Hue = hue;

        // The colour of a default marker, in degrees on the colour wheel.
        public float Hue { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor DefaultMarker(float hue) => new(hue);
    }

    public class MarkerOptions : Java.Lang.Object
    {
        internal LatLng Position;
        internal string Title, Snippet;
        internal BitmapDescriptor Icon;

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetSnippet(string snippet)
        {
            Snippet = snippet;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            Icon = icon;
            return this;
        }
    }

    public class Marker : Java.Lang.Object
    {
        readonly GoogleMap map;

        internal Marker(GoogleMap map, MarkerOptions options)
        {
            this.map = map;
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
            Icon = options.Icon ?? BitmapDescriptorFactory.DefaultMarker(0);
        }

        public LatLng Position { get; }
        public string Title { get; }
        public string Snippet { get; }

        // The icon drawn, readable so the device can tell its colour.
        public BitmapDescriptor Icon { get; private set; }

        public bool IsInfoWindowShown => map.InfoWindowMarker == this;

        public void SetIcon(BitmapDescriptor icon) => Icon = icon;

        public void ShowInfoWindow() => map.InfoWindowMarker = this;
    }
}
