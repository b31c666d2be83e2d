using System.Collections.Generic;
using DotSpatial.Topology;
using MicroStationDGN;

namespace stools
{
    /// <summary>
    /// DotSpatial helpers: vertices to a polygon, and its buffer.
    /// </summary>
    public static class mdsp
    {
        /// <summary>
        /// The shell is the X,Y of the vertices in order, Z dropped, closed by repeating the first
        /// point when the last differs.
        /// </summary>
        public static Polygon cpoly(Point3d[] verts)
        {
            List<Coordinate> shell = new List<Coordinate>();
            for (int i = 0; i < verts.Length; i++)
            {
                shell.Add(new Coordinate(verts[i].X, verts[i].Y));
            }
            if (verts.Length > 0 && (verts[0].X != verts[verts.Length - 1].X || verts[0].Y != verts[verts.Length - 1].Y))
            {
                shell.Add(new Coordinate(verts[0].X, verts[0].Y));
            }
            return new Polygon(shell);
        }
        /// <summary>
        /// The polygon buffered by buf drawing units.
        /// </summary>
        public static Polygon create_buffer(Polygon poly, double buf)
        {
            return poly.Buffer(buf);
        }
    }
}
