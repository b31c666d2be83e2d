// Replacement for DotSpatial.Topology, which no registry here serves: only the members that the
// library calls, with the geometry handed to NetTopologySuite.
using System.Collections.Generic;
using System.Linq;
using NTS = NetTopologySuite.Geometries;

namespace DotSpatial.Topology
{
    public class Coordinate
    {
        public double X, Y;
        public Coordinate(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public class Polygon
    {
        public IList<Coordinate> Coordinates { get; private set; }

        public Polygon(IEnumerable<Coordinate> shell)
        {
            Coordinates = shell.ToList();
        }
        /// <summary>The NetTopologySuite buffer of the polygon, as a new polygon of its shell.</summary>
        public Polygon Buffer(double distance)
        {
            NTS.Polygon poly = new NTS.GeometryFactory().CreatePolygon(Coordinates.Select(c => new NTS.Coordinate(c.X, c.Y)).ToArray());
            NTS.Polygon buffered = (NTS.Polygon)poly.Buffer(distance);
            return new Polygon(buffered.Shell.Coordinates.Select(c => new Coordinate(c.X, c.Y)));
        }
    }
}
