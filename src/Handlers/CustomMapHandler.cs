/*
 * Android map handler that draws pins as Google Maps markers and routes marker, info-window and
 * map taps back to the shared map control. Construction plugs in a property mapper, so setting
 * MyPins copies those pins into the map's Pins collection. Connecting the handler asks the native
 * view for the map asynchronously, and the ready callback then adds a colored marker for each pin
 * and stores that marker on the pin. The click handlers find a pin by exact coordinate match, so
 * two pins at the same position both resolve to the first one.
 */
using TalviBex.Model;
using TalviBex.Utils;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Maps.Handlers;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Storage;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Gms.Location;
using Android.Graphics.Drawables;
using TalviBex.Platforms.Android;
using Map = Microsoft.Maui.Controls.Maps.Map;
using Pin = Microsoft.Maui.Controls.Maps.Pin;

namespace TalviBex.Handlers
{
    public partial class CustomMapHandler : MapHandler
    {
        public CustomMapHandler() : base(MapHandlerCommandMapper.CustomMapper)
        { }

        protected override void ConnectHandler(MapView platformView)
        {
            base.ConnectHandler(platformView);
            // Markers can only be added once GetMapAsync hands the GoogleMap to the callback, so
            // pin drawing is deferred to OnMapReady.
            platformView.GetMapAsync(new OnMapReadyCallback(this));
        }

        public void UpdateMarker(MyPin pin)
        {
            // Marker is set only by AddCustomPin, so a pin not yet placed on the map is left
            // alone; otherwise its color is refreshed from its subject.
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
            // The returned marker is kept on the pin so UpdateMarker and later recoloring can
            // reach the native marker.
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
                // The cast assumes the virtual view is a MyMap; only pins present when the map
                // becomes ready are drawn here.
                foreach (MyPin pin in (_mapHandler.VirtualView as MyMap).Pins)
                {
                    _mapHandler.AddCustomPin(map, pin);
                }

                // A first tap on a pin selects it, recolors it, shows its info window and centers
                // the map on it while keeping the current visible radius; a tap on the already
                // selected pin calls its OnMarkerClicked instead.
                map.MarkerClick += (sender, e) =>
                {
                    var map = _mapHandler.VirtualView as MyMap;
                    var clickedMarker = e.Marker;

                    MyPin selectedPin = (MyPin)map.Pins.FirstOrDefault(p =>
                        p.Location.Latitude == clickedMarker.Position.Latitude && p.Location.Longitude == clickedMarker.Position.Longitude);

                    if (selectedPin != null)
                    {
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

            // Info-window taps reopen the window and forward to OnMarkerClicked whenever the pin
            // is found, whether or not it was selected.
            map.InfoWindowClick += (sender, e) =>
            {
                var map = _mapHandler.VirtualView as MyMap;
                var clickedMarker = e.Marker;

                MyPin selectedPin = (MyPin)map.Pins.FirstOrDefault(p =>
                    p.Location.Latitude == clickedMarker.Position.Latitude && p.Location.Longitude == clickedMarker.Position.Longitude);

                clickedMarker.ShowInfoWindow();

                if (selectedPin != null)
                    selectedPin.OnMarkerClicked(selectedPin);
            };

            // A tap on empty map clears the selection, so the next marker tap counts as a first
            // tap again.
            map.MapClick += (sender, e) =>
            {
                var map = _mapHandler.VirtualView as MyMap;
                map.SelectedPin = null;
            };
        }
            
        }
    }

    /// <summary>
    /// Maps the MyPins property so pins are added again whenever the handler updates that
    /// property.
    /// </summary>
    public static class MapHandlerCommandMapper
    {
        /// <summary>
        /// Adds additional commands of our own using a command mapper
        /// </summary>
        public static PropertyMapper<Map, CustomMapHandler> CustomMapper =
            new(MapHandler.Mapper)
            {
                [nameof(MyMap.MyPins)] = AddCustomMarkers
            };

        private static void AddCustomMarkers(CustomMapHandler handler, Map map)
        {
            // The pattern match skips any Map that is not a MyMap, so plain maps are left
            // untouched, as is a MyMap whose MyPins was never set.
            if (handler.VirtualView is MyMap customMap && customMap.MyPins != null)
            {
                foreach (var pin in customMap.MyPins)
                {
                    map.Pins.Add(pin);
                }
            }
        }
    }

}
