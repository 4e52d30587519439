using TalviBex.Model;
using TalviBex.Utils;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Maps.Handlers;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Controls.Maps;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Gms.Location;

namespace TalviBex.Handlers
{
    public partial class CustomMapHandler : MapHandler
    {
        public CustomMapHandler()
        { }

        protected override void ConnectHandler(MapView platformView)
        {
            // The base handler has to create and wire up the native map before pins can be added
            // to it.
            base.ConnectHandler(platformView);

            var myMap = (MyMap)VirtualView;

            // The cast throws rather than giving null when the view is not a MyMap, so this check
            // only covers a null view.
            if (myMap != null)
            {
                foreach (var pin in myMap.Markers)
                {
                    platformView.AddPin(pin);
                }
            }
        }

    }

    /// <summary>
    /// Maps the Markers property so pins are added again whenever the handler updates that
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
                [nameof(MyMap.Markers)] = AddCustomMarkers
            };

        private static void AddCustomMarkers(CustomMapHandler handler, Map map)
        {
            // The pattern match skips any Map that is not a MyMap, so plain maps are left
            // untouched.
            if (handler.VirtualView is MyMap customMap)
            {
                foreach (var pin in customMap.Markers)
                {
                    map.AddPin(pin);
                }
            }
        }
    }

}
