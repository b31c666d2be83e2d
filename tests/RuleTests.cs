/*
 * Checks three rules of the mymicro shape builders: create_shape_elem projecting
 * longitude/latitude ordinates to UTM for a given zone, with micro2poly converting back; long
 * vertex lists being chained into complex shapes of line strings; and reorder_vertex forcing a
 * chosen winding.
 */
using System.Linq;
using MicroStationDGN;
using stools;
using Xunit;

namespace tests
{
    public class RuleTests : Session
    {
        [Fact]
        public void UtmReferenceAndRoundTrip()
        {
            // Pairs are longitude then latitude: (51.389, 35.6892), (51, 0) and (52.5, 20).
            decimal[] lonlat = { 51.3890m, 35.6892m, 51, 0, 52.5m, 20 };
            ShapeElement shape = (ShapeElement)mymicro.create_shape_elem(lonlat, at, 39);
            Assert.Equal(535196.78, shape.get_Vertex(1).X, 0.05);
            Assert.Equal(3949546.79, shape.get_Vertex(1).Y, 0.05);
            // Longitude 51 is the central meridian of zone 39, so on the equator it projects to
            // easting 500000, northing 0.
            Assert.Equal(500000, shape.get_Vertex(2).X, 1e-6);
            Assert.Equal(0, shape.get_Vertex(2).Y, 1e-6);
            decimal[] back = mygeo.micro2poly((Point3d[])shape.GetVertices(), 39).OrdinatesArray;
            for (int i = 0; i < lonlat.Length; i++)
            {
                // Projecting and then unprojecting returns each ordinate to within 1e-7 degrees.
                Assert.Equal((double)lonlat[i], (double)back[i], 1e-7);
            }
        }

        [Fact]
        public void CreateShapeElemKeepsPointsInZone0AndChainsAbove4999()
        {
            // Zone 0, the default, keeps the raw coordinates; the trailing unpaired 9 is dropped,
            // and the ring closes at (1,2).
            Assert.Equal(new[] { P(1, 2), P(3, 4), P(1, 2) }, mymicro.create_shape_elem(new decimal[] { 1, 2, 3, 4, 9 }, at).AsShapeElement.GetVertices());
            decimal[] ordinates = Enumerable.Range(0, 10000).Select(i => (decimal)i).ToArray();
            Assert.Equal(MsdElementType.msdElementTypeShape, mymicro.create_shape_elem(ordinates.Take(9998).ToArray(), at).Type);
            // 9998 ordinates (4999 points) still give a plain shape, while 10000 ordinates give a
            // complex shape.
            Assert.Equal(MsdElementType.msdElementTypeComplexShape, mymicro.create_shape_elem(ordinates, at).Type);
        }

        [Fact]
        public void ComplexPolyChainsLineStringsOf4999()
        {
            Point3d[] verts = Enumerable.Range(0, 12000).Select(i => P(i, i % 7)).ToArray();
            ComplexShapeElement shape = mymicro.draw_complex_poly(verts, at);
            LineElement[] lines = mymicro.enum2elems(shape.GetSubElements()).Cast<LineElement>().ToArray();
            // Each part after the first starts at the previous part's end, so 4999 + 4998 + 2003 =
            // 12000 distinct vertices.
            Assert.Equal(new[] { 4999, 4999, 2004 }, lines.Select(l => l.GetVertices().Length));
            Assert.Equal(lines[0].EndPoint, lines[1].StartPoint);
            Assert.Equal(lines[1].EndPoint, lines[2].StartPoint);
            // The last part ends at the last input vertex, with no closing point appended.
            Assert.Equal(verts[11999], lines[2].EndPoint);
            Assert.Equal("L", shape.Level.Name);
        }

        [Fact]
        public void ReorderVertexTurnsEitherWinding()
        {
            Point3d[] counterclockwise = { P(0, 0), P(1, 0), P(1, 1), P(0, 1), P(0, 0) };
            Point3d[] clockwise = counterclockwise.Reverse().ToArray();
            // Copies keep the expected arrays intact whatever reorder_vertex does to its argument;
            // true always yields clockwise order and the default yields counterclockwise, from
            // either input winding.
            Assert.Equal(clockwise, mymicro.reorder_vertex(counterclockwise.ToArray(), true));
            Assert.Equal(counterclockwise, mymicro.reorder_vertex(counterclockwise.ToArray()));
            Assert.Equal(counterclockwise, mymicro.reorder_vertex(clockwise.ToArray()));
            Assert.Equal(clockwise, mymicro.reorder_vertex(clockwise.ToArray(), true));
        }
    }
}
