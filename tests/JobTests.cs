/*
 * Runs the mymicro facade and the mygeo helpers against a fresh Application for every test, and
 * checks the outcome through that application's own state: the Journal of key-ins and view
 * commands, the active model's Elements and Attachments, ActiveSettings and MessageCenter. Every
 * test class derives from Session, whose constructor attaches mymicro before the test body runs
 * and whose Dispose quits the application afterwards. The assertions that compare a whole journal
 * hold only if nothing else writes to it between the first call and the check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Geo;
using MicroStationDGN;
using stools;
using Xunit;

// mymicro is a static facade over one session: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>A stand-in MicroStation started for each test, with the library attached to it.</summary>
    public abstract class Session : IDisposable
    {
        /// <summary>
        /// xUnit builds a new test-class instance for each test, so every test gets its own
        /// Application, journal and model.
        /// </summary>
        protected readonly Application app = new Application();
        /// <summary>
        /// Shared symbology for the drawing calls; the Drawing test checks that color 2, level L
        /// with description d, style name "1", weight 3 and the lock all reappear on the created
        /// element.
        /// </summary>
        protected readonly attrib at = new attrib { color = 2, levelname = "L", leveldesc = "d", style = 1, weight = 3, islock = true };
        /// <summary>
        /// Read on each access rather than cached, so it always reflects whatever model the
        /// application currently has active.
        /// </summary>
        protected ModelReference model { get { return app.ActiveModelReference; } }

        /// <summary>
        /// Field initializers run before the constructor body, so app already exists when mymicro
        /// attaches to it.
        /// </summary>
        protected Session() { mymicro.create_mymicro(); }
        /// <summary>
        /// Quitting is what detaches the library; the Attach test shows that a new create_mymicro
        /// after Quit leaves isok false.
        /// </summary>
        public void Dispose() { app.Quit(); }
        /// <summary>
        /// Z stays at its default 0; Point3d values compare by value, which keeps expected vertex
        /// lists short.
        /// </summary>
        protected static Point3d P(double x, double y) { return new Point3d { X = x, Y = y }; }
        /// <summary>
        /// Queued inputs are consumed in order by later pick calls, so each test queues exactly the
        /// points and resets its picks will read.
        /// </summary>
        protected void Enter(MsdCadInputType type, double x = 0, double y = 0) { app.CadInputQueue.UserInput(type, x, y); }
    }

    public class JobTests : Session
    {
        const MsdCadInputType Point = MsdCadInputType.msdCadInputTypeDataPoint, Reset = MsdCadInputType.msdCadInputTypeReset;

        [Fact]
        public void Attach()
        {
            // The Session constructor has already attached, so isok is true before any call.
            Assert.True(mymicro.isok);
            app.Quit();
            mymicro.create_mymicro();
            Assert.False(mymicro.isok);
        }

        [Fact]
        public void KeyIns()
        {
            // Each call adds exactly one journal entry in call order: set_grid(true) becomes a
            // view-attributes key-in ending "Grid True", set_kipelem_inflood(1) sets keepOriginal
            // in the region tool settings, and clear_selection keys in CHOOSE NONE.
            mymicro.run_macro("macro one");
            mymicro.run_command("place point");
            mymicro.set_grid(true);
            mymicro.set_kipelem_inflood(1);
            mymicro.clear_selection();
            Assert.Equal(new[] { "key-in macro one", "key-in place point",
                "key-in MDL KEYIN BENTLEY.VIEWATTRIBUTESDIALOG,VAD VIEWATTRIBUTESDIALOG SETATTRIBUTE 0 Grid True",
                "set tcb->msToolSettings.createRegion.keepOriginal = 1 in REGION", "key-in CHOOSE NONE" }, app.Journal);
            mymicro.draw_circle(0, 0, 1);
            // del_all leaves the model empty, including the circle drawn just before.
            mymicro.del_all();
            Assert.Empty(model.Elements);
            // GetTempFileName creates an empty file, so this path exists on disk while the
            // ".missing" one does not.
            string file = Path.GetTempFileName();
            mymicro.ref_file(file);
            mymicro.ref_file(file + ".missing");
            // Only the existing file ends up attached; the missing path is dropped without adding
            // an entry.
            Assert.Equal(new[] { file }, model.Attachments);
            mymicro.DETTACH_REF();
            Assert.Empty(model.Attachments);
        }

        [Fact]
        public void DesignFiles()
        {
            // A unique directory per run keeps a.dgn, b.dgn and a.dxf from clashing with files
            // left by earlier runs.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string a = Path.Combine(dir, "a.dgn"), b = Path.Combine(dir, "b.dgn"), dxf = Path.Combine(dir, "a.dxf");
            File.WriteAllText(a, "");
            // a exists, so opening it returns an empty string; b was never written, so both open
            // calls return a message that contains its path.
            Assert.Equal("", mymicro.open_file(a));
            // get_active_file yields the bare file name, while get_activefilename yields the full
            // path.
            Assert.Equal("a.dgn", mymicro.get_active_file());
            Assert.Equal(a, mymicro.get_activefilename());
            Assert.Contains(b, mymicro.open_file(b));
            Assert.Contains(b, mymicro.open_file_prog(b));
            Assert.Equal("", mymicro.open_file_prog(a));
            mymicro.save_as(a, b);
            // save_as writes b with a single line naming the V8 format; exp_dxf then writes the
            // DXF format line followed by one line per element, giving its type and level.
            Assert.Equal(new[] { "msdDesignFileFormatV8" }, File.ReadAllLines(b));
            mymicro.draw_line(P(0, 0), P(1, 1), at);
            mymicro.exp_dxf(dxf);
            Assert.Equal(new[] { "msdDesignFileFormatDXF", "msdElementTypeLine L" }, File.ReadAllLines(dxf));
        }

        [Fact]
        public void Levels()
        {
            // Arguments run name, description, color, style, weight: "Roads", 3, 1, 2 come back as
            // Description, ElementColor, LineStyle "1" and LineWeight.
            Level road = mymicro.create_layer("road", "Roads", 3, 1, 2);
            Assert.Equal(Tuple.Create("Roads", 3, 2, "1"), Tuple.Create(road.Description, road.ElementColor, road.ElementLineWeight, road.ElementLineStyle.Name));
            // A second create with an existing name returns the same Level; description, color and
            // style stay unchanged, but the weight becomes 5.
            Assert.Same(road, mymicro.create_layer("road", "Other", -10, -10, 5));
            Assert.Equal(Tuple.Create("Roads", 3, 5, "1"), Tuple.Create(road.Description, road.ElementColor, road.ElementLineWeight, road.ElementLineStyle.Name));
            // An empty name yields a level named ERR_layer instead of one with an empty name.
            Assert.Equal("ERR_layer", mymicro.create_layer("").Name);
            mymicro.create_layer("road_edge");
            mymicro.create_layer("rail");
            mymicro.layer_on_off("road", false);
            // Switching off "road" also hides "road_edge", while "rail" stays displayed.
            Assert.Equal(new[] { false, false, true }, new[] { "road", "road_edge", "rail" }.Select(n => app.ActiveDesignFile.Levels.Find(n).IsDisplayed));
            mymicro.set_active_level("rail");
            Assert.Equal("rail", app.ActiveSettings.Level.Name);
        }

        [Fact]
        public void ActiveSymbology()
        {
            mymicro.set_active_color(4);
            mymicro.set_active_we(5);
            // A numeric style of 6 becomes the style named "6".
            mymicro.set_active_ls(6);
            Assert.Equal(Tuple.Create(4, 5, "6"), Tuple.Create(app.ActiveSettings.Color, app.ActiveSettings.LineWeight, app.ActiveSettings.LineStyle.Name));
            mymicro.set_active_color(-1);
            mymicro.set_active_we(-1);
            mymicro.set_active_ls(-1);
            // Passing -1 to each setter selects ByLevel for color, weight and line style alike.
            Assert.Equal(Tuple.Create(Application.ByLevel, Application.ByLevel, "ByLevel"), Tuple.Create(app.ActiveSettings.Color, app.ActiveSettings.LineWeight, app.ActiveSettings.LineStyle.Name));
        }

        [Fact]
        public void Drawing()
        {
            LineElement line = mymicro.draw_line(P(0, 0), P(1, 1), at);
            Assert.Equal(Tuple.Create(2, "L", "d", "1", 3, true), Tuple.Create(line.Color, line.Level.Name, line.Level.Description, line.LineStyle.Name, line.LineWeight, line.IsLocked));
            Assert.Equal(MsdElementType.msdElementTypeArc, mymicro.draw_arc(P(0, 0), P(1, 1), P(2, 0), at).Type);
            // The polygon is closed by repeating the first vertex, so three points in give four
            // vertices out.
            Assert.Equal(new[] { P(0, 0), P(1, 0), P(1, 1), P(0, 0) }, mymicro.draw_polygon(new[] { P(0, 0), P(1, 0), P(1, 1) }, at).GetVertices());
            ShapeElement rect = (ShapeElement)mymicro.get_elem_byid(mymicro.draw_rect(new myrect { x1 = 0, y1 = 0, x2 = 4, y2 = 2 }, at));
            // The rectangle from (0,0) to (4,2) is traced (0,0), (0,2), (4,2), (4,0) and then
            // closed back at (0,0).
            Assert.Equal(new[] { P(0, 0), P(0, 2), P(4, 2), P(4, 0), P(0, 0) }, rect.GetVertices());
            EllipseElement circle = mymicro.draw_circle(10, 10, 2);
            // With no attrib argument the circle goes on level temp with color 1.
            Assert.Equal(Tuple.Create(P(10, 10), 2.0, "temp", 1), Tuple.Create(circle.Center, circle.PrimaryRadius, circle.Level.Name, circle.Color));
            TextElement text = (TextElement)mymicro.get_elem_byid(mymicro.draw_text(5, 5, "abc", at, 2, 0.5f));
            // Arguments after the attrib are text height 2 and rotation 0.5; color and level come
            // from at.
            Assert.Equal(Tuple.Create("abc", 2.0, "L", 2, 0.5), Tuple.Create(text.Text, text.TextStyle.Height, text.Level.Name, text.Color, text.Rotation.Angle));
            // Passing false builds the shape without adding it; draw_elem adds it afterwards.
            ShapeElement bare = mymicro.draw_polygon(new[] { P(0, 0), P(1, 0), P(1, 1) }, at, false);
            mymicro.draw_elem(bare);
            DLong added = mymicro.add_element(mymicro.linestring2shape(line));
            Assert.Equal(model.Elements.Last().ID, added);
            // Eight elements: line, arc, polygon, rectangle, circle, text, the bare shape once via
            // draw_elem, and the converted line, which shows the false call added nothing.
            Assert.Equal(8, model.Elements.Count);
        }

        [Fact]
        public void Elements()
        {
            // This overload takes x1, y1, x2, y2 directly and returns the new element's ID.
            DLong id = mymicro.draw_rect(0, 0, 2, 2, at);
            Assert.True(mymicro.islastelem(id));
            Assert.True(mymicro.is_equal_id(id, mymicro.get_last_elem().ID));
            LineElement line = mymicro.draw_line(P(0, 0), P(5, 0), new attrib { levelname = "K" });
            Assert.False(mymicro.islastelem(id));
            Assert.False(mymicro.is_equal_id(id, line.ID));
            mymicro.change_elem_color(id, 7);
            Assert.Equal(7, mymicro.get_elem_byid(id).Color);
            // Changing a color rewrites the element, which the journal records with the low part
            // of its ID.
            Assert.Contains("rewrite element " + id.Low, app.Journal);
            // The first list filters by level and the second by type; level L with no types
            // matches only the rectangle, because the line is on K.
            Assert.Equal(new[] { id }, mymicro.enum2elems(mymicro.get_elem_by_type_symb(new[] { "L" }, new MsdElementType[0])).Select(e => e.ID));
            Assert.Equal(new[] { line }, mymicro.enum2elems(mymicro.get_elem_by_type_symb(new string[0], new[] { MsdElementType.msdElementTypeLine })));
            // Only elements on the listed levels are deleted, so the rectangle on L remains.
            mymicro.delete_all_element(new List<string> { "K" });
            Assert.Equal(new[] { id }, model.Elements.Select(e => e.ID));
            mymicro.draw_line(P(0, 0), P(5, 0), at);
            mymicro.delete_elem((Element)mymicro.get_elem_byid(id));
            Assert.Single(model.Elements);
            // With no argument every element is removed.
            mymicro.delete_all_element();
            Assert.Empty(model.Elements);
        }

        [Fact]
        public void ElementContents()
        {
            Point3d o1 = P(1, 2), o2 = P(1, 0);
            Matrix3d m = app.Matrix3dFromAxisAndRotationAngle(2, 0);
            TextElement t1 = app.CreateTextElement1(null, "one", ref o1, ref m), t2 = app.CreateTextElement1(null, "two", ref o2, ref m);
            // A text node yields its component texts in order.
            Assert.Equal(new[] { t1, t2 }, mymicro.get_text_from_textnode(new TextNodeElement(t1, t2)));
            Assert.Equal(o1, mymicro.get_text_userorigin(t1));
            Array open = new[] { P(0, 0), P(1, 0), P(1, 1) }, closed = new[] { P(0, 0), P(1, 0), P(0, 0) };
            LineElement l1 = app.CreateLineElement1(null, ref open), l2 = app.CreateLineElement1(null, ref closed);
            Assert.False(mymicro.is_closed_linestring(l1));
            // A line string counts as closed when its last vertex equals its first.
            Assert.True(mymicro.is_closed_linestring(l2));
            Array chain = new[] { l1, l2 };
            // The parts' vertices are concatenated without merging shared points: 3 from l1 plus 3
            // from l2 gives 6.
            Assert.Equal(new[] { P(0, 0), P(1, 0), P(1, 1), P(0, 0), P(1, 0), P(0, 0) }, mymicro.get_all_vert_of_element(app.CreateComplexShapeElement1(ref chain, MsdFillMode.msdFillModeNotFilled)));
            // An open line string becomes a shape by repeating its first point at the end.
            Assert.Equal(new[] { P(0, 0), P(1, 0), P(1, 1), P(0, 0) }, mymicro.linestring2shape(l1).GetVertices());
            Array repeats = new[] { P(0, 0), P(0, 0), P(2, 0), P(2, 0), P(2, 2), P(0, 0) };
            // Only consecutive repeats are removed: the doubled (0,0) and (2,0) collapse, while
            // the closing (0,0) stays.
            Assert.Equal(new[] { P(0, 0), P(2, 0), P(2, 2), P(0, 0) }, mymicro.delete_duplicate_vertex(app.CreateShapeElement1(null, ref repeats, MsdFillMode.msdFillModeNotFilled)).GetVertices());
        }

        [Fact]
        public void Geometry()
        {
            ShapeElement rect = mymicro.draw_polygon(new[] { P(0, 0), P(0, 50), P(100, 50), P(100, 0) }, at);
            _Element back = mymicro.dotpoly2elem(mymicro.elem2dotpoly(rect));
            // Converting to a dot polygon and back keeps every vertex.
            Assert.Equal(rect.GetVertices(), back.AsShapeElement.GetVertices());
            Range3d buffered = mymicro.get_buffer(rect, 5).Range;
            // A buffer of 5 widens each side by 5: 100 + 2×5 = 110 and 50 + 2×5 = 60, checked to
            // six decimals.
            Assert.Equal(110, buffered.High.X - buffered.Low.X, 6);
            Assert.Equal(60, buffered.High.Y - buffered.Low.Y, 6);
            // Sides of 3 and 4 between (1,1) and (4,5) give a distance of 5.
            Assert.Equal(5, mymicro.len_2_point(1, 1, 4, 5));
            // Adjacent duplicates go, but (0,0) is kept where it comes back after (1,0).
            Assert.Equal(new[] { P(0, 0), P(1, 0), P(0, 0), P(2, 0) }, mymicro.del_dupvert(new[] { P(0, 0), P(0, 0), P(1, 0), P(0, 0), P(2, 0), P(2, 0) }));
            Element flood = mymicro.flood_point(new Element[] { rect }, P(10, 10));
            // A point inside the rectangle floods a region with the rectangle's range, added as
            // the model's last element; a point outside yields null.
            Assert.Equal(rect.Range, flood.Range);
            Assert.Same(flood, model.Elements.Last());
            Assert.Null(mymicro.flood_point(new Element[] { rect }, P(200, 10)));
        }

        [Fact]
        public void Picks()
        {
            Enter(Point, 3, 4);
            Assert.Equal(P(3, 4), mymicro.get_point());
            Enter(Reset);
            // A reset in place of a point makes get_point return the default, all-zero Point3d.
            Assert.Equal(new Point3d(), mymicro.get_point());
            // Corners are given in both diagonal orders, (5,1)/(2,4) and then (2,1)/(5,4), and
            // both normalise to x1=2, y1=1, x2=5, y2=4.
            foreach (double x in new[] { 5, 2 })
            {
                Enter(Point, x, 1);
                Enter(Point, 7 - x, 4);
                myrect r = mymicro.get_rect("corners");
                Assert.Equal(Tuple.Create(2.0, 1.0, 5.0, 4.0, true), Tuple.Create(r.x1, r.y1, r.x2, r.y2, r.isdef));
            }
            Enter(Reset);
            // A reset in place of the first corner leaves the rectangle marked undefined.
            Assert.False(mymicro.get_rect("corners").isdef);
            ShapeElement a = mymicro.draw_polygon(new[] { P(0, 0), P(0, 2), P(2, 2) }, at), b = mymicro.draw_polygon(new[] { P(10, 10), P(10, 12), P(12, 12) }, at);
            mymicro.draw_line(P(20, 20), P(21, 21), at);
            Enter(Point, 1, 1);
            Enter(Point, 11, 11);
            Enter(Reset);
            // Picks continue until a reset; the points in a and b select those shapes, and the
            // line at (20,20) is never picked.
            Assert.Equal(new[] { a, b }, mymicro.enum2elems(mymicro.get_obj()));
            Enter(Point, 1, 1);
            Assert.Same(a, mymicro.get_single_obj(new List<MsdElementType> { MsdElementType.msdElementTypeShape }));
            Enter(Point, 1, 1);
            // The queued pick hits shape a, but the type filter allows only lines, so the result
            // is null.
            Assert.Null(mymicro.get_single_obj(new List<MsdElementType> { MsdElementType.msdElementTypeLine }));
            ShapeElement fence = mymicro.draw_polygon(new[] { P(-1, -1), P(-1, 11), P(11, 11) }, at, false);
            // The fence is never added to the model; selecting through it returns a and b and
            // leaves out the line.
            Assert.Equal(new[] { a, b }, mymicro.enum2elems(mymicro.get_elem_from_shape(fence)));
        }

        [Fact]
        public void Views()
        {
            mymicro.zoom_rect(new myrect { x1 = 0, y1 = 0, x2 = 4, y2 = 2 }, 2);
            mymicro.zoom_to_point(5, 5, 1);
            mymicro.ZoomAboutElement(mymicro.draw_line(P(0, 0), P(2, 2), at), 0.5, 3);
            mymicro.fit_all();
            // Each zoom keys in WINDOW AREA EXTENDED 1, enters two corner points in the target
            // view, resets and redraws that view; around (5,5) the window runs from (4,4) to
            // (6,6), and around the line from (0,0) to (2,2) it runs from (-1,-1) to (3,3).
            Assert.Equal(new[] { "key-in WINDOW AREA EXTENDED 1", "data point 0,0,0 view 2", "data point 4,2,0 view 2", "reset", "redraw view 2",
                "key-in WINDOW AREA EXTENDED 1", "data point 4,4,0 view 1", "data point 6,6,0 view 1", "reset", "redraw view 1",
                "key-in WINDOW AREA EXTENDED 1", "data point -1,-1,0 view 3", "data point 3,3,0 view 3", "reset", "redraw view 3",
                "fit view 1", "redraw view 1" }, app.Journal);
            // Clearing the model first makes the flag circle the only element to inspect.
            model.Elements.Clear();
            mymicro.flag_view(P(1, 1), true);
            // With true nothing is drawn; with false one circle is drawn on level temp and redrawn
            // by its ID.
            Assert.Empty(model.Elements);
            mymicro.flag_view(P(1, 1), false);
            EllipseElement flag = (EllipseElement)model.Elements.Single();
            Assert.Equal("temp", flag.Level.Name);
            Assert.True(flag.PrimaryRadius > 2.5);
            Assert.Contains("redraw element " + flag.ID.Low, app.Journal);
            mymicro.set_pos(1, 2, 3, 4);
            // Arguments map in order to left, top, width and height.
            Assert.Equal(Tuple.Create(1, 2, 3, 4), Tuple.Create(app.LeftPosition, app.TopPosition, app.Width, app.Height));
        }

        [Fact]
        public void Messages()
        {
            mymicro.sms("a", "ERR");
            mymicro.sms("b", "INFO");
            mymicro.sms("c", "info");
            Assert.Equal("c", mymicro.get_last_msg());
            Assert.Equal(MsdMessageCenterPriority.msdMessageCenterPriorityNone, app.MessageCenter.GetMessage(0).Priority);
            Assert.Equal(MsdMessageCenterPriority.msdMessageCenterPriorityInfo, app.MessageCenter.GetMessage(1).Priority);
            // The three priorities differ, so "INFO" and "info" are matched case-sensitively.
            Assert.Equal(MsdMessageCenterPriority.msdMessageCenterPriorityError, app.MessageCenter.GetMessage(2).Priority);
        }

        [Fact]
        public void OracleGeometry()
        {
            SdoGeometry poly = mygeo.micro2poly(new[] { P(51.5, 35.5), P(52, 36) });
            Assert.Equal(Tuple.Create(2003, 8307), Tuple.Create(poly.Sdo_Gtype, poly.Sdo_Srid));
            Assert.Equal(new decimal[] { 1, 1003, 1 }, poly.ElemArray);
            // Ordinates are flattened pair by pair, x before y, into decimals.
            Assert.Equal(new decimal[] { 51.5m, 35.5m, 52, 36 }, poly.OrdinatesArray);
            SdoGeometry points = mygeo.Multipoint(new decimal[] { 1, 2, 3, 4, 5, 6, 7 });
            Assert.Equal(Tuple.Create(2005, 8307), Tuple.Create(points.Sdo_Gtype, points.Sdo_Srid));
            // Seven ordinates, an odd count, still produce a multipoint geometry.
            Assert.Equal(new decimal[] { 1, 1, 3 }, points.ElemArray);
        }
    }
}
