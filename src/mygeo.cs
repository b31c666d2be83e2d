/*
 * Builds Oracle Spatial SdoGeometry values from coordinates: micro2poly flattens MicroStation
 * points into a longitude/latitude ordinate array for a polygon, and Multipoint wraps an
 * already-flat array; both stamp SRID 8307.
 */
using Geo;
using MicroStationDGN;

namespace stools
{
    public static class mygeo
    {
        /// <summary>
        /// Output is interleaved as x,y pairs, so three points yield six decimals; zone 0 means the
        /// points are already latitude/longitude and are copied unconverted.
        /// </summary>
        static private decimal[] microverts2geomarry(MicroStationDGN.Point3d[] po, int zone)
        {
            decimal[] output = new decimal[po.Length * 2];

            double lat = 0;
            double lon = 0;
            for (int i = 0; i < po.Length; i++)
            {
                if (zone != 0)
                {
                    // Y is passed as northing and X as easting, and the zone is the same for every
                    // point.
                    Utm.iUTM2LatLon(po[i].Y, po[i].X, zone, out lat, out lon);
                }
                else
                {
                    lat = po[i].Y;
                    lon = po[i].X;
                }
                // Longitude goes first as x, latitude second as y.
                output[i * 2] = (decimal)lon; //x
                output[i * 2 + 1] = (decimal)lat; //y

            }
            return output;
        }


        static public SdoGeometry micro2poly(MicroStationDGN.Point3d[] po, int zone = 0)
        {
            int sdo_gtype = 2003;
            int sdo_srid = 8307;


            SdoGeometry sdo_poly = new SdoGeometry();
            sdo_poly.Sdo_Gtype = sdo_gtype;
            sdo_poly.Sdo_Srid = sdo_srid;
            // Element info of offset 1, type 1003 and interpretation 1 declares one exterior ring
            // of straight segments starting at the first ordinate.
            sdo_poly.ElemArray = new decimal[] { 1, 1003, 1 };
            sdo_poly.OrdinatesArray = microverts2geomarry(po, zone);
            return sdo_poly;
        }

        static public Geo.SdoGeometry Multipoint(decimal[] vert)
        {
            int sdo_gtype = 2005;
            int sdo_srid = 8307;

            Geo.SdoGeometry sdo_multipoint = new Geo.SdoGeometry();
            sdo_multipoint.Sdo_Gtype = sdo_gtype;
            sdo_multipoint.Sdo_Srid = sdo_srid;
            // Point count is half the array length; an odd length such as 7 truncates to 3 points.
            sdo_multipoint.ElemArray = new decimal[] { 1, 1, vert.Length / 2 };
            sdo_multipoint.OrdinatesArray = vert;
            return sdo_multipoint;
        }

    }
    
}
