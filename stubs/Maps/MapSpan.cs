// Stands in for Microsoft.Maui.Maps of .NET MAUI Maps: a map region and distances.
namespace Microsoft.Maui.Maps
{
    public sealed class MapSpan
    {
        MapSpan(Location center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Location Center { get; }

        public Distance Radius { get; }

        /// <summary>
        /// Keeps the radius as given, while MAUI stores the span in degrees and derives Radius from
        /// them.
        /// </summary>
        public static MapSpan FromCenterAndRadius(Location center, Distance radius) => new(center, radius);
    }

    public readonly struct Distance
    {
        const double MetersPerMile = 1609.344;

        public Distance(double meters) => Meters = meters;

        public double Meters { get; }

        public double Miles => Meters / MetersPerMile;

        public static Distance FromMiles(double miles) => new(miles * MetersPerMile);
    }
}
