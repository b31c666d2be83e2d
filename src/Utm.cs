/*
 * Converts between WGS84 latitude and longitude in degrees and UTM northing and easting in metres
 * using the transverse Mercator series. iLatLon2UTM goes forward through the meridian arc length
 * M. iUTM2LatLon goes back through the footpoint latitude. Both share the ellipsoid constants and
 * the leading arc coefficient m1, so each inverts the other's arc term.
 */
using System;

namespace stools
{
    /// <summary>
    /// UTM: transverse Mercator on the WGS84 ellipsoid, scale 0.9996, false easting 500000, no
    /// false northing, central meridian zone * 6 - 183 degrees. The zone is used as given.
    /// </summary>
    public static class Utm
    {
        const double a = 6378137;
        const double f = 1 / 298.257223563;
        const double k0 = 0.9996;
        const double e2 = f * (2 - f);
        const double ep2 = e2 / (1 - e2);
        const double deg = Math.PI / 180;
        // The leading coefficient of the meridian arc series, shared by both directions.
        const double m1 = 1 - e2 / 4 - 3 * e2 * e2 / 64 - 5 * e2 * e2 * e2 / 256;

        public static void iLatLon2UTM(double lat, double lon, out double northing, out double easting, ref int zone)
        {
            double phi = lat * deg;
            double sin = Math.Sin(phi), cos = Math.Cos(phi), tan = Math.Tan(phi);
            double N = a / Math.Sqrt(1 - e2 * sin * sin);
            double T = tan * tan;
            double C = ep2 * cos * cos;
            // A is the longitude offset from the central meridian in radians, scaled by cos(lat).
            // For example, zone 33 puts the central meridian at 33*6-183 = 15 degrees, so lon 15
            // makes A = 0, the easting exactly 500000 and the northing k0*M.
            double A = cos * (lon - (zone * 6 - 183)) * deg;
            // M is the meridian arc length from the equator in metres. It is 0 at lat 0, so
            // equator points get northing 0. Southern latitudes give negative northings because no
            // false northing is added.
            double M = a * (m1 * phi
                - (3 * e2 / 8 + 3 * e2 * e2 / 32 + 45 * e2 * e2 * e2 / 1024) * Math.Sin(2 * phi)
                + (15 * e2 * e2 / 256 + 45 * e2 * e2 * e2 / 1024) * Math.Sin(4 * phi)
                - 35 * e2 * e2 * e2 / 3072 * Math.Sin(6 * phi));
            easting = 500000 + k0 * N * (A + (1 - T + C) * Math.Pow(A, 3) / 6
                + (5 - 18 * T + T * T + 72 * C - 58 * ep2) * Math.Pow(A, 5) / 120);
            northing = k0 * (M + N * tan * (A * A / 2 + (5 - T + 9 * C + 4 * C * C) * Math.Pow(A, 4) / 24
                + (61 - 58 * T + T * T + 600 * C - 330 * ep2) * Math.Pow(A, 6) / 720));
        }

        public static void iUTM2LatLon(double northing, double easting, int zone, out double lat, out double lon)
        {
            // mu undoes the leading term of M: the northing is divided by k0 and by a*m1. phi1,
            // the footpoint latitude, then corrects mu with the e1 series.
            double mu = northing / k0 / (a * m1);
            double e1 = (1 - Math.Sqrt(1 - e2)) / (1 + Math.Sqrt(1 - e2));
            double phi1 = mu + (3 * e1 / 2 - 27 * Math.Pow(e1, 3) / 32) * Math.Sin(2 * mu)
                + (21 * e1 * e1 / 16 - 55 * Math.Pow(e1, 4) / 32) * Math.Sin(4 * mu)
                + 151 * Math.Pow(e1, 3) / 96 * Math.Sin(6 * mu)
                + 1097 * Math.Pow(e1, 4) / 512 * Math.Sin(8 * mu);
            double sin = Math.Sin(phi1), cos = Math.Cos(phi1), tan = Math.Tan(phi1);
            double N1 = a / Math.Sqrt(1 - e2 * sin * sin);
            double T1 = tan * tan;
            double C1 = ep2 * cos * cos;
            double R1 = a * (1 - e2) / Math.Pow(1 - e2 * sin * sin, 1.5);
            double D = (easting - 500000) / (N1 * k0);
            lat = (phi1 - N1 * tan / R1 * (D * D / 2 - (5 + 3 * T1 + 10 * C1 - 4 * C1 * C1 - 9 * ep2) * Math.Pow(D, 4) / 24
                + (61 + 90 * T1 + 298 * C1 + 45 * T1 * T1 - 252 * ep2 - 3 * C1 * C1) * Math.Pow(D, 6) / 720)) / deg;
            lon = zone * 6 - 183 + (D - (1 + 2 * T1 + C1) * Math.Pow(D, 3) / 6
                + (5 - 2 * C1 + 28 * T1 - 3 * C1 * C1 + 8 * ep2 + 24 * T1 * T1) * Math.Pow(D, 5) / 120) / cos / deg;
        }
    }
}
