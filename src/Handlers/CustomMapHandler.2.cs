using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics.Drawables;
using TalviBex.Model;
using TalviBex.Platforms.Android;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Maps.Handlers;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Storage;
using Pin = Microsoft.Maui.Controls.Maps.Pin;

namespace TalviBex.Handlers
{
    public class CustomMapHandler : MapHandler
    {
        protected override  void ConnectHandler(MapView nativeView)
        {
            base.ConnectHandler(nativeView);
            // Pins are drawn in the ready callback, once the native GoogleMap exists.
            nativeView.GetMapAsync(new OnMapReadyCallback(this));
        }

        /// <summary>
        /// Does nothing for pins not yet drawn. Otherwise it refreshes the pin colour from its
        /// subject and opens the info window.
        /// </summary>
        public void UpdateMarker(MyPin pin)
        {
            if (pin.Marker != null)
            {
                pin.Marker.ShowInfoWindow();
                pin.BackgroundColor = pin.Subject.SubjectPinColor;
                pin.Marker.SetIcon(BitmapDescriptorFactory.DefaultMarker(pin.BackgroundColor));
            }
        }

        public void AddCustomPin(GoogleMap map, MyPin pin)
        {
            var markerOptions = new MarkerOptions();
            markerOptions.SetPosition(new LatLng(pin.Location.Latitude, pin.Location.Longitude));
            markerOptions.SetTitle(pin.Label);
            markerOptions.SetSnippet(pin.Address);
            var pinColor = pin.BackgroundColor;
            markerOptions.SetIcon(BitmapDescriptorFactory.DefaultMarker(pinColor));
            // Keep the native marker on the pin so UpdateMarker can recolour it later. It stays
            // null until the map is ready.
            pin.Marker = map.AddMarker(markerOptions);

        }

        private class OnMapReadyCallback : Java.Lang.Object, IOnMapReadyCallback
        {
            private readonly CustomMapHandler _mapHandler;

            public OnMapReadyCallback(CustomMapHandler mapHandler)
            {
                _mapHandler = mapHandler;
            }

            public void OnMapReady(GoogleMap map)
            {
                foreach (MyPin pin in (_mapHandler.VirtualView as MyMap).Pins)
                {
                    _mapHandler.AddCustomPin(map, pin);
                }

                map.MarkerClick += (sender, e) =>
                {
                    var map = _mapHandler.VirtualView as MyMap;
                    var clickedMarker = e.Marker;

                    // The tapped pin is found by exact coordinate equality. If several pins share
                    // a position, the first one wins.
                    MyPin selectedPin = (MyPin)map.Pins.FirstOrDefault(p =>
                        p.Location.Latitude == clickedMarker.Position.Latitude && p.Location.Longitude == clickedMarker.Position.Longitude);

                    if (selectedPin != null)
                    {
                        // The first tap selects the pin and centres on it at the current radius. A
                        // tap on the pin that is already selected runs its click action.
                        if (map.SelectedPin != selectedPin)
                        {
                            map.SelectedPin = selectedPin;
                            clickedMarker.SetIcon(BitmapDescriptorFactory.DefaultMarker(selectedPin.BackgroundColor));
                            clickedMarker.ShowInfoWindow();
                            map.MoveToRegion(MapSpan.FromCenterAndRadius(selectedPin.Location, map.VisibleRegion.Radius));
                        }

                        else
                            selectedPin.OnMarkerClicked(selectedPin);
                    }
                };

            map.InfoWindowClick += (sender, e) =>
            {
                var map = _mapHandler.VirtualView as MyMap;
                var clickedMarker = e.Marker;

                MyPin selectedPin = (MyPin)map.Pins.FirstOrDefault(p =>
                    p.Location.Latitude == clickedMarker.Position.Latitude && p.Location.Longitude == clickedMarker.Position.Longitude);

                // Reopen the info window so it stays visible after the tap.
                clickedMarker.ShowInfoWindow();

                if (selectedPin != null)
                    selectedPin.OnMarkerClicked(selectedPin);
            };

            // Tapping empty map clears the selection, so the next marker tap counts as a first tap
            // again.
            map.MapClick += (sender, e) =>
            {
                var map = _mapHandler.VirtualView as MyMap;
                map.SelectedPin = null;
            };
        }
            
        }
    }
}
