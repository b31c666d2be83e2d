/*
 * Drives a running MicroStation session through its COM object model, keeping one application
 * handle that every method uses. create_mymicro must succeed first, because it is the only place
 * that handle is set. Drawing methods take an attrib for colour, level, style, weight and lock,
 * and use create_layer to find or create the target level. Polygons move between DotSpatial and
 * MicroStation through vertex arrays, and those above about 4999 vertices become complex shapes
 * assembled from chained line strings. Interactive methods send key-ins and data points through
 * the CAD input queue, then read the user's clicks or resets back from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Oracle.DataAccess.Client;
using System.IO;
using DotSpatial.Topology;

using MicroStationDGN;
namespace stools
{
    public static class mymicro
    {
        /// <summary>
        /// Shared application handle used by every method; it stays null until create_mymicro
        /// attaches to a running instance.
        /// </summary>
        static MicroStationDGN.Application cadm;
        /// <summary>
        /// Becomes true only when create_mymicro attaches, and false when that attach throws, so
        /// callers can test it before using the other methods.
        /// </summary>
        public static bool isok = false;
        public static void run_macro(string mac)
        {
            // The text is queued as a key-in, exactly as if typed in the key-in field.
            cadm.CadInputQueue.SendCommand(mac, false);
        }
        public static void exp_dxf(string fn)
        {
            // Writes the active design file as DXF under the new name, passing true as the
            // overwrite argument.
            cadm.ActiveDesignFile.SaveAs(fn, true, MsdDesignFileFormat.msdDesignFileFormatDXF);
        }
        public static void layer_on_off(string ln, bool stat)
        {
            // The Levels collection is 1-based, so index i reads item i + 1.
            for (int i = 0; i < cadm.ActiveDesignFile.Levels.Count; i++)
            {
                Level level = (Level)cadm.ActiveDesignFile.Levels[i + 1];
                // Substring match: passing "road" toggles both "road_main" and "main_road", and
                // every matching level changes, not just the first.
                if (level.Name.Contains(ln))
                {
                    level.IsDisplayed = stat;
                    
                }
            }
            // Only view 1 is redrawn, so other open views may show the old level display until
            // refreshed.
            cadm.ActiveDesignFile.Views[1].Redraw();
        }
        public static void ref_file(string fn)
        {
            if (File.Exists(fn))
            {
                try
                {
                    // Attaches the file as a coincident reference at the same coordinates; a
                    // missing file is skipped, and any exception from the attach is caught and
                    // discarded, so the caller is never told about a failure.
                    cadm.ActiveModelReference.Attachments.AddCoincident(fn, null, "", "", true);
                }
                catch (Exception ex)
                {
                }
            }
        }
        public static string get_active_file()
        {
           // Returns the bare file name; get_activefilename returns the full path instead.
           return cadm.ActiveDesignFile.Name;
        }
        public static void draw_elem(_Element ele)
        {
            cadm.ActiveModelReference.AddElement(ele);
        }
        public static Polygon elem2dotpoly(_Element elem)
        {
            // Vertices come from get_all_vert_of_element, so complex elements contribute all their
            // sub-element vertices in order before mdsp.cpoly builds the polygon.
            var a = get_all_vert_of_element(elem);
            return mdsp.cpoly(a);
        }
        public static bool is_equal_id(DLong d1,DLong d2)
        {
            // DLongComp takes its arguments by ref, so the IDs are copied into locals first; a
            // result of 0 means equal.
            DLong d1f = d1;
            DLong d2f = d2;
            if (cadm.DLongComp(ref d1f,ref d2f)==0)
            {
                return true;
            }
            return false;
        }
        public static void sms(string msg, string cod)
        {  // microstation message
            MessageCenter M = cadm.MessageCenter;

            MsdMessageCenterPriority iPriority = MsdMessageCenterPriority.msdMessageCenterPriorityNone;

            // Only "ERR" and "INFO" raise the priority; any other code, including null, keeps the
            // None priority.
            switch (cod)
            {
                case "ERR":
                    iPriority = MsdMessageCenterPriority.msdMessageCenterPriorityError; // 10
                    break;
                case "INFO":
                    iPriority = MsdMessageCenterPriority.msdMessageCenterPriorityInfo; //12
                    break;
                default:
                    break;
            }

            M.AddMessage(msg, "ttte", iPriority, false);
        }
        public static string get_last_msg()
        {
            MessageCenter M = cadm.MessageCenter;
            // Reads whatever entry the message center holds at index 0.
            return M.GetMessage(0).Message;
        }
        public static _Element get_last_elem()
        {
            // islastelem compares this element's ID against one saved earlier.
            return cadm.ActiveModelReference.GetLastValidGraphicalElement();
            
        }
        public static bool islastelem(DLong oldid)
        {
            // True means the newest graphical element still has the saved ID, so nothing graphical
            // has been added since that ID was taken.
            DLong d1f = get_last_elem().ID;
            DLong d2f = oldid;
            if (cadm.DLongComp(ref d1f, ref d2f) == 0)
            {
                return true;
            }
            return false;
        }
        public static _Element dotpoly2elem(Polygon poly)
        {
            List<Point3d> vert = new List<Point3d>();
            for (int i = 0; i < poly.Coordinates.Count; i++)
            {
                // Z is forced to 0, so the element is always planar whatever the polygon carried.
                vert.Add(p3d(poly.Coordinates[i].X, poly.Coordinates[i].Y, 0));
            }
            // Here 4998 or fewer coordinates stay a simple shape, while 4999 or more go the
            // complex path; either way the element is built with default symbology and is not
            // added to the model.
            if (poly.Coordinates.Count < 4999)
            {
                return (_Element)draw_polygon(vert.ToArray(), new attrib(), false);
            }
            else
            {
                return (_Element)draw_complex_poly(vert.ToArray(), new attrib(), false);
            }
        }
        public static _Element get_buffer(_Element ele,double buf)
        {
            // The element is converted to a polygon, buffered by mdsp.create_buffer, and converted
            // back; the result is a new element that is not added to the model.
            return dotpoly2elem(mdsp.create_buffer(elem2dotpoly(ele), buf));
        }
        public static Point3d[] get_all_vert_of_element(_Element ele)
        {
            List<Point3d> lp = new List<Point3d>();
            // Line strings and shapes return their vertex arrays directly; complex strings and
            // shapes recurse into each sub-element and concatenate the results, so shared
            // endpoints of chained pieces appear twice; any other element type, including a plain
            // two-point line, yields an empty array.
            switch (ele.Type)
            {
                case MsdElementType.msdElementTypeLineString:
                    return ele.AsLineElement.GetVertices() as Point3d[];
                case MsdElementType.msdElementTypeShape:
                    return ele.AsShapeElement.GetVertices() as Point3d[];
                case MsdElementType.msdElementTypeComplexString:
                case MsdElementType.msdElementTypeComplexShape:
                    ElementEnumerator el = ele.AsComplexElement.GetSubElements();
                    while (el.MoveNext())
                    {
                        Point3d[] pd = get_all_vert_of_element(el.Current);
                        for (int i = 0; i < pd.Length; i++)
                        {
                            lp.Add(pd[i]);
                        }
                    }
                    break;
            }
            return lp.ToArray();
        }
        public static void DETTACH_REF(string fn = "")
        {
            // Detaches every reference attachment in the active model through a key-in.
            cadm.CadInputQueue.SendCommand("reference detach all", false);
        }
        public static string get_activefilename()
        {
            return cadm.ActiveDesignFile.FullName;
        }
        public static double len_2_point(double x1,double y1,double x2,double y2)
        {
            Point2d pa = cadm.Point2dFromXY(x1,y1);
            Point2d pb = cadm.Point2dFromXY(x2,y2);
            // Planar distance only: (0,0) to (3,4) gives 5.
            return cadm.Point2dDistance( ref pa,ref pb);
        }
        public static void change_elem_color(DLong idd,int colo)
        {
            _Element elemtochange = get_elem_byid(idd);
            elemtochange.Color = colo;
            // Rewrite stores the changed colour in the design file; without it the change stays on
            // the in-memory element.
            elemtochange.Rewrite();
        }
        public static Element[] enum2elems(ElementEnumerator menum)
        {
            List<Element> le = new List<Element>();
            // Drains the enumerator, so it is positioned past its end when this returns.
            while (menum.MoveNext())
            {
                le.Add((Element)menum.Current);
            }
            return le.ToArray();
        }
        public static Element flood_point(Element[] aCandidates,Point3d po)
        {
            try
            {
                Array candidates = aCandidates;
                // Computes the enclosed boundary around the seed point from the candidate elements
                // and adds it to the model; any failure in the flood or the add returns null
                // instead of throwing.
                _Element ret = cadm.GetFloodBoundary(ref candidates, null, ref po, 1, false, 0.01, MsdFillMode.msdFillModeNotFilled);
                cadm.ActiveModelReference.AddElement(ret);
                return ret as Element;
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        public static EllipseElement draw_circle(double x, double y, double r, string lay = "temp", int colo = 1)
        {
            // Three points on the circle, left, top and right of the centre, define the ellipse
            // with equal radii r.
            Point3d pa = p3d(x - r, y);
            Point3d pb = p3d(x, y + r);
            Point3d pc = p3d(x + r, y);
            EllipseElement ell = cadm.CreateEllipseElement1(null,
                        ref pa, ref pb, ref pc, MsdFillMode.msdFillModeUseActive);
            // The level is found or created by name, so a first call creates a "temp" level.
            ell.Level = create_layer(lay);
            ell.Color = colo;
            cadm.ActiveModelReference.AddElement((_Element)ell);
            cadm.RedrawAllViews();
            return ell;
        }
        public static void zoom_rect(myrect rect, int intView = 1)
        {
            MicroStationDGN.View View = cadm.ActiveDesignFile.Views[intView];
            // The window-area command is given two opposite corners as data points and a reset to
            // finish, then the chosen view is redrawn.
            cadm.CadInputQueue.SendCommand("WINDOW AREA EXTENDED 1", false);
            cadm.CadInputQueue.SendDataPoint(p3d(rect.x1, rect.y1), intView);
            cadm.CadInputQueue.SendDataPoint(p3d(rect.x2, rect.y2), intView);
            cadm.CadInputQueue.SendReset();
            View.Redraw();
        }
        public static void ZoomAboutElement(_Element ele, double dblFactor, int intView)
        {
            Range3d Box;
            MicroStationDGN.View View = cadm.ActiveDesignFile.Views[intView];
            Box = ele.Range;
            // Calculate width.
            if (dblFactor != 1)
            {
                double dx = dblFactor * (Box.High.X - Box.Low.X), dy = dblFactor * (Box.High.Y - Box.Low.Y);
                Box.Low.X -= dx;
                Box.Low.Y -= dy;
                Box.High.X += dx;
                Box.High.Y += dy;
            }
            //Zoom Method
            cadm.CadInputQueue.SendCommand("WINDOW AREA EXTENDED 1", false);
            cadm.CadInputQueue.SendDataPoint(Box.Low, intView);
            cadm.CadInputQueue.SendDataPoint(Box.High, intView);
            cadm.CadInputQueue.SendReset();
            View.Redraw();
        }
        public static _Element get_elem_byid(DLong idd)
        {
            return cadm.ActiveModelReference.GetElementByID(ref idd);
        }
        public static ElementEnumerator get_obj()
        {
            // Starts element selection with an empty selection set and switches PowerSelector into
            // add mode, both through the C expression and the key-in.
            cadm.CadInputQueue.SendCommand("choose none", false);
            cadm.CadInputQueue.SendCommand("choose element", false);
            cadm.SetCExpressionValue("powerSelectInfo.prefs.currMode", 1, "PSELECT");
            cadm.CadInputQueue.SendCommand("POWERSELECTOR MODE ADD", false);
            for (;;)
            {
                // Each input other than a reset is forwarded as a data point in view 1, adding
                // whatever lies there to the selection; a reset ends the loop.
                CadInputMessage cim = cadm.CadInputQueue.GetInput(MsdCadInputType.msdCadInputTypeAny);
                if (cim.InputType == MsdCadInputType.msdCadInputTypeReset)
                {
                    break;
                }
                cadm.CadInputQueue.SendDataPoint(cim.Point, 1);
            }
            // Restores PowerSelector to new mode and the default command before returning, so
            // later picks replace rather than add.
            cadm.SetCExpressionValue("powerSelectInfo.prefs.currMode", 0, "PSELECT");
            cadm.CadInputQueue.SendCommand("POWERSELECTOR MODE NEW", false);
            cadm.CommandState.StartDefaultCommand();
            // The selected elements are read only after the mode has been restored.
            return cadm.ActiveModelReference.GetSelectedElements();
        }
        public static _Element get_single_obj(List<MsdElementType> typ)
        {
            cadm.CadInputQueue.SendCommand("choose none", false);
            cadm.CadInputQueue.SendCommand("choose element", false);
            cadm.SetCExpressionValue("powerSelectInfo.prefs.currMode", 0, "PSELECT");
            cadm.CadInputQueue.SendCommand("POWERSELECTOR MODE NEW", false);
            CadInputMessage cim = cadm.CadInputQueue.GetInput(MsdCadInputType.msdCadInputTypeAny);
            // Waits for one input; only a data point is forwarded, so any other input leaves the
            // selection empty and the method returns null.
            if (cim.InputType == MsdCadInputType.msdCadInputTypeDataPoint)
            {
                cadm.CadInputQueue.SendDataPoint(cim.Point, 1);
            }
            ElementEnumerator enumer = cadm.ActiveModelReference.GetSelectedElements();
            cadm.CadInputQueue.SendCommand("choose none", false);
            // Only the first selected element is tested: it is returned when its type appears in
            // typ, otherwise null, so an empty typ list always gives null.
            if (enumer.MoveNext())
            {
                for (int i = 0; i < typ.Count; i++)
                {
                    if (enumer.Current.Type == typ[i])
                    {
                        return enumer.Current;
                    }
                }
            }
            return null;
        }
        public static void clear_selection()
        {
            cadm.CadInputQueue.SendCommand("CHOOSE NONE", false);
            cadm.CommandState.StartDefaultCommand();
        }
        public static void set_active_level(string lev, string desc = "")
        {
            // Creates the level if needed and makes it active; any exception is discarded, leaving
            // the previous active level.
            try
            {
                cadm.ActiveSettings.Level = create_layer(lev, desc);

            }
            catch (Exception ex)
            {
            }
        }
        public static _Element create_shape_elem(decimal[] geomvert, attrib at, int zone = 0,bool draw2cad=true)
        {
            List<Point3d> pointList = new List<Point3d>();
            double X, Y;
            // geomvert holds flat coordinate pairs, so 6 values give 3 points and an odd trailing
            // value is ignored.
            for (int i = 0; i < geomvert.Length / 2; i++)
            {
                if (zone != 0)
                {
                    // With a non-zero zone, each pair is passed to Utm.iLatLon2UTM in reversed
                    // order and its outputs fill Y then X; zone goes by ref, so the call may
                    // change it for the following points.
                    Utm.iLatLon2UTM(Convert.ToDouble(geomvert[i * 2 + 1]), Convert.ToDouble(geomvert[i * 2]), out Y, out X, ref zone);
                }
                else
                {
                    X = Convert.ToDouble(geomvert[i * 2]);
                    Y = Convert.ToDouble(geomvert[i * 2 + 1]);
                }
                pointList.Add(p3d(X, Y, 0));
            }
            _Element ret;
            // More than 4999 points go the complex path; exactly 4999 stays a simple shape.
            if (pointList.Count > 4999)
            {
                ret = (_Element)draw_complex_poly(pointList.ToArray(), at,draw2cad);
            }
            else
            {
                ret = (_Element)draw_polygon(pointList.ToArray(), at, draw2cad);
            }
            return ret;
        }
        public static void delete_all_element(List<string> layernames=null)
        {
            ElementScanCriteria sc = new ElementScanCriteria();
            // With null, every level is scanned; with a list, only the named levels are, and
            // create_layer creates any that are missing; an empty list excludes all levels and
            // includes none.
            if (layernames != null)
            {
                sc.ExcludeAllLevels();
                for (int i = 0; i < layernames.Count; i++)
                {
                    sc.IncludeLevel(create_layer(layernames[i]));
                }
            }
            ElementEnumerator Enumerator = null;

            Enumerator = cadm.ActiveModelReference.Scan(sc);

            while (Enumerator.MoveNext())
            {
                // Non-graphical elements found by the scan are left in place.
                if (Enumerator.Current.IsGraphical == true)
                {
                    cadm.ActiveModelReference.RemoveElement(Enumerator.Current);
                }
            }
        }
        public static ElementEnumerator get_elem_by_type_symb(string[] levname,MsdElementType[] typ)
        {
            ElementScanCriteria sc = new ElementScanCriteria();
            // An empty level or type array means no filter on that criterion, so two empty arrays
            // scan everything in the active model.
            if (levname.Length != 0)
            {
                sc.ExcludeAllLevels();
                for (int i = 0; i < levname.Length; i++)
                {
                    sc.IncludeLevel(create_layer(levname[i]));
                }
            }
            if(typ.Length!=0)
            {
                sc.ExcludeAllTypes();
                for(int i=0;i<typ.Length;i++)
                {
                    sc.IncludeType(typ[i]);
                }
            }
            return cadm.ActiveModelReference.Scan(sc);
        }
        public static void set_kipelem_inflood(int val)
        {
            // The value is written unchanged into the region tool's keep-original setting.
            cadm.SetCExpressionValue("tcb->msToolSettings.createRegion.keepOriginal", val, "REGION");
        }
        public static ElementEnumerator get_elem_from_shape(_Element elem)
        {
            // Defines the fence from the element's outline in view 1; clip off, overlap on and
            // void off make the contents include elements inside the shape or crossing its edge.
            Fence fence =cadm.ActiveDesignFile.Fence;
            fence.DefineFromElement( cadm.ActiveDesignFile.Views[1], elem);
            cadm.ActiveSettings.FenceClip = false;
            cadm.ActiveSettings.FenceOverlap = true;
            cadm.ActiveSettings.FenceVoid = false;
            fence.Draw();
            // The fence stays defined and drawn after this returns.
            return fence.GetContents(false, false);
        }
        public static bool is_closed_linestring(LineElement ol)
        {
            Point3d sp = ol.StartPoint;
            Point3d ep = ol.EndPoint;
            // Closure requires an exact zero distance, so a tiny gap between start and end counts
            // as open.
            if (cadm.Point3dDistance(ref sp,ref ep)==0) return true;
            else return false;
        }
        public static ShapeElement linestring2shape(LineElement ol)
        {
            Array verts = ol.GetVertices();
            // Builds a new unfilled shape from the line string's vertices without adding it to the
            // model.
            return cadm.CreateShapeElement1(null, ref verts, MsdFillMode.msdFillModeNotFilled);
        }
        /// <summary>
        /// Shared point factory used by most methods in this class; z defaults to 0.
        /// </summary>
        public static Point3d p3d(double x,double y,double z=0)
        {
            return cadm.Point3dFromXYZ(x,y,z);
        }
        public static List<TextElement> get_text_from_textnode(TextNodeElement Tex)
        {
            List<TextElement> ret =new List<TextElement>();
            ElementEnumerator children = Tex.GetSubElements();
            while (children.MoveNext())
            {
                // Only direct text children are kept; other child types are skipped.
                if (children.Current.Type == MsdElementType.msdElementTypeText)
                    ret.Add(children.Current.AsTextElement);
            }                    
            return ret;
        }
        public static DLong draw_rect(double xmin, double ymin, double xmax, double ymax, attrib symb)
        {
            // Five points with the first repeated close the ring, running (xmin,ymin),
            // (xmin,ymax), (xmax,ymax), (xmax,ymin).
            List<Point3d> vert = new List<Point3d>();
            vert.Add(p3d(xmin, ymin, 0));
            vert.Add(p3d(xmin, ymax, 0));
            vert.Add(p3d(xmax, ymax, 0));
            vert.Add(p3d(xmax, ymin, 0));
            vert.Add(p3d(xmin, ymin, 0));
            return draw_polygon(vert.ToArray(),symb).ID;
        }
        public static DLong draw_rect(myrect rect, attrib symb)
        {
            // Treats x1,y1 as the lower-left and x2,y2 as the upper-right corner, the order
            // get_rect produces.
            return draw_rect(rect.x1, rect.y1, rect.x2, rect.y2,symb);
        }
        public static ComplexShapeElement draw_complex_poly(Point3d[] vert, attrib symb,bool add2drawing=true)
        {
            ComplexShapeElement ret;
            List<ChainableElement> cel = new List<ChainableElement>();
            LineElement tline;
            List<Point3d> lp = new List<Point3d>();
            Array arrpts;
            // Vertices are split into line strings of at most 4999 points, and each new piece
            // starts with the previous piece's last point so the pieces chain without gaps. For
            // 10000 vertices this yields pieces of 4999, 4999 and 4 points.
            for (int i = 0; i < vert.Length; i++)
            {
                if (lp.Count < 4999)
                {
                    lp.Add(vert[i]);
                }
                else
                {
                    arrpts = lp.ToArray();
                    tline = cadm.CreateLineElement1(null, ref arrpts);
                    cel.Add(tline.AsChainableElement);
                    Point3d last = lp[lp.Count - 1];
                    lp.Clear();
                    lp.Add(last);
                    lp.Add(vert[i]);
                }
            }
            if (lp.Count > 0)
            {
                arrpts = lp.ToArray();
                tline = cadm.CreateLineElement1(null, ref arrpts);
                cel.Add(tline.AsChainableElement);
                lp.Clear();
            }
            arrpts = cel.ToArray();
            ret= cadm.CreateComplexShapeElement1(ref arrpts, MsdFillMode.msdFillModeNotFilled);
            // When not adding to the drawing, the shape is returned bare, without symbology.
            if (!add2drawing)
            {
                return ret;
            }
            ret.Color = symb.color;
            ret.Level = create_layer(symb.levelname, symb.leveldesc);
            // The style number is looked up by its text form as a line-style name.
            ret.LineStyle = cadm.ActiveDesignFile.LineStyles[symb.style.ToString()];
            ret.LineWeight = symb.weight;
            ret.IsLocked = symb.islock;
            cadm.ActiveModelReference.AddElement((_Element)ret);
            return ret;
        }
        public static LineElement draw_line(Point3d p1, Point3d p2, attrib symb)
        {
            LineElement ret = cadm.CreateLineElement2(null, ref p1, ref p2);
            ret.Color = symb.color;
            ret.Level = create_layer(symb.levelname, symb.leveldesc);
            ret.LineStyle = cadm.ActiveDesignFile.LineStyles[symb.style.ToString()];
            ret.LineWeight = symb.weight;
            ret.IsLocked = symb.islock;
            cadm.ActiveModelReference.AddElement((_Element)ret);
            return ret;
        }
        public static void save_as(string t1, string t2)
        {
            // Opens the source file for program access, saves a V8 copy under the second name, and
            // the finally block closes the source even when the save throws.
            var v = cadm.OpenDesignFileForProgram(t1, false);
            try
            {
                v.SaveAs(t2, true, MsdDesignFileFormat.msdDesignFileFormatV8);
            }
            finally
            {
                v.Close();
            }
        }
        public static ArcElement draw_arc(Point3d p1, Point3d p2, Point3d p3, attrib symb)
        {
            // Builds the arc from three points, applies the attrib symbology and adds it to the
            // model.
            ArcElement ret = cadm.CreateArcElement3(null, ref p1, ref p2, ref p3);
            ret.Color = symb.color;
            ret.Level = create_layer(symb.levelname, symb.leveldesc);
            ret.LineStyle = cadm.ActiveDesignFile.LineStyles[symb.style.ToString()];
            ret.LineWeight = symb.weight;
            ret.IsLocked = symb.islock;
            cadm.ActiveModelReference.AddElement((_Element)ret);
            return ret;
        }
        public static ShapeElement draw_polygon(Point3d[] vert, attrib symb,bool draw2map=true)
        {
            ShapeElement ret;
            Array verts = vert;
            ret = cadm.CreateShapeElement1(null, ref verts, MsdFillMode.msdFillModeNotFilled);
            // With draw2map false, the shape has default symbology and is not in the model;
            // dotpoly2elem and create_shape_elem rely on this path.
            if (!draw2map)
            {
                return ret;
            }
            ret.Color = symb.color;
            ret.Level = create_layer(symb.levelname, symb.leveldesc);
            ret.LineStyle = cadm.ActiveDesignFile.LineStyles[symb.style.ToString()];
            ret.LineWeight = symb.weight;
            ret.IsLocked = symb.islock;
            cadm.ActiveModelReference.AddElement((_Element)ret);
            return ret;
        }
        public static Point3d[] reorder_vertex(Point3d[] lp, bool clockwise = false)
        {
            double sum = 0;
            double X, Y;
            // Sums (x2 - x1)(y2 + y1) over consecutive pairs without wrapping, so the closing edge
            // counts only when the last point repeats the first. For (0,0),(0,1),(1,1),(1,0),(0,0)
            // the terms are 0, 2, 0, 0, giving 2, which is positive and therefore clockwise.
            for (int i = 0; i < lp.Length - 1; i++)
            {
                sum += (lp[i + 1].X - lp[i].X) * (lp[i + 1].Y + lp[i].Y);
            }
            // A sum of exactly 0 counts as clockwise, so with the default clockwise=false such
            // input is reversed.
            if ((sum < 0 && clockwise) || (sum >= 0 && clockwise == false))
            {
                // Reverses the passed array in place and returns that same array; swapped points
                // get Z 0, while an odd-length middle point keeps its Z.
                for (int i = 0; i < lp.Length / 2; i++)
                {
                    X = lp[i].X;
                    Y = lp[i].Y;
                    lp[i] = p3d(lp[lp.Length - 1 - i].X, lp[lp.Length - 1 - i].Y);
                    lp[lp.Length - 1 - i] = p3d(X, Y);
                }
            }
            return lp;

        }
        public static Point3d[] del_dupvert(Point3d[] lpo)
        {
            List<Point3d> lp = new List<Point3d>();
            // A point is dropped when the next one has the same X and Y, and the final point is
            // always kept: (0,0),(0,0),(1,1) becomes (0,0),(1,1). An empty array throws on the
            // final index.
            for (int i = 0; i < lpo.Length - 1; i++)
            {
                if (lpo[i].X == lpo[i + 1].X && lpo[i].Y == lpo[i + 1].Y)
                {
                    continue;
                }
                else
                {
                    lp.Add(lpo[i]);
                }
            }
            lp.Add(lpo[lpo.Length - 1]);
            return lp.ToArray();
        }
        public static ShapeElement delete_duplicate_vertex(ShapeElement sh)
        {
            List<Point3d> lp = new List<Point3d>();
            double X = -10000;
            double Y = -10000;
            // Vertices are read 1-based, each compared only with the last kept one, and kept
            // points lose their Z; the new shape uses the active fill mode and is not added to the
            // model.
            for (int i = 1; i <= sh.VerticesCount; i++)
            {
                if (sh.get_Vertex(i).X == X && sh.get_Vertex(i).Y == Y)
                {
                    continue;
                }
                else
                {
                    X = sh.get_Vertex(i).X;
                    Y = sh.get_Vertex(i).Y;
                    lp.Add(p3d(X, Y));
                }
            }
            Array arrpts = lp.ToArray();
            return cadm.CreateShapeElement1(null, ref arrpts, MsdFillMode.msdFillModeUseActive);
        }
        public static myrect get_rect(string mes)
        {
            myrect ret = new myrect();
            // Activates the Place Block tool so the user sees the rectangle while choosing
            // corners.
            cadm.CadInputQueue.SendCommand("DMSG ACTIVATETOOLBYPATH \\Drawing\\Polygons\\Place Block", false);
            cadm.CadInputQueue.SendCommand("PLACE BLOCK ICON", false);
            cadm.ShowPrompt(mes);
            // Sets the command label shown in the status area.
            cadm.ShowCommand("انتخاب");
            CadInputMessage cim = cadm.CadInputQueue.GetInput(MsdCadInputType.msdCadInputTypeAny);
            //one click
            Point3d op;
            Point3d ep;
            if (cim.InputType == MsdCadInputType.msdCadInputTypeDataPoint)
            {
                op = cim.Point;
                // Echoing the first click to the tool starts its rubber-band rectangle before the
                // second click.
                cadm.CadInputQueue.SendDataPoint(op, 1);
                // second click
                cim = cadm.CadInputQueue.GetInput(MsdCadInputType.msdCadInputTypeAny);
                if (cim.InputType == MsdCadInputType.msdCadInputTypeDataPoint)
                {
                    ep = cim.Point;
                }
                else
                {
                    // Any non-data-point input, such as a reset, returns isdef false; every exit
                    // first restores element selection.
                    ret.isdef = false;
                    cadm.CadInputQueue.SendCommand("choose element", false);
                    return ret;
                }
            }
            else
            {
                ret.isdef = false;
                cadm.CadInputQueue.SendCommand("choose element", false);
                return ret;
            }
            cadm.CadInputQueue.SendCommand("choose element", false);
            double ox, ex, oy, ey;
            // Corners are normalised so x1 <= x2 and y1 <= y2: clicks at (5,2) and (1,8) give x
            // 1..5 and y 2..8.
            if (op.X < ep.X)
            {
                ox = op.X; ex = ep.X;
            }
            else
            {
                ox = ep.X; ex = op.X;
            }
            if (op.Y < ep.Y)
            {
                oy = op.Y; ey = ep.Y;
            }
            else
            {
                oy = ep.Y; ey = op.Y;
            }
            ret.x1 = ox; ret.x2 = ex;
            ret.y1 = oy; ret.y2 = ey;
            ret.isdef = true;
            return ret;

        }
        public static void set_active_ls(int st)
        {
            // -1 selects the ByLevel line style; other numbers are looked up by name, and a
            // missing style is ignored.
            if (st == -1)
            {
                try
                {
                    cadm.ActiveSettings.LineStyle = cadm.ByLevelLineStyle();
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                try
                {
                    cadm.ActiveSettings.LineStyle = cadm.ActiveDesignFile.LineStyles[st.ToString()];
                }
                catch (Exception ex)
                {
                }
            }
        }
        public static void fit_all()
        {
            try
            {
                // Fits and redraws view 1 only; errors such as a closed view are discarded.
                cadm.ActiveDesignFile.Views[1].Fit(true);
                cadm.ActiveDesignFile.Views[1].Redraw();
            }
            catch (Exception ex)
            {
            }
        }
        public static void set_grid(bool bb = false)
        {
            if (bb)
            {
                // Toggles the grid attribute through the view attributes dialog key-in for view
                // index 0.
                cadm.CadInputQueue.SendCommand("MDL KEYIN BENTLEY.VIEWATTRIBUTESDIALOG,VAD VIEWATTRIBUTESDIALOG SETATTRIBUTE 0 Grid True", false);
            }
            else
                cadm.CadInputQueue.SendCommand("MDL KEYIN BENTLEY.VIEWATTRIBUTESDIALOG,VAD VIEWATTRIBUTESDIALOG SETATTRIBUTE 0 Grid False", false);
        }
        public static void set_active_we(int we)
        {
            // -1 selects ByLevel weight; any other value is used as the weight number.
            if (we == -1)
            {
                cadm.ActiveSettings.LineWeight = cadm.ByLevelLineWeight();
            }
            else
                cadm.ActiveSettings.LineWeight = we;
        }
        public static void set_active_color(int colo)
        {
            // -1 selects ByLevel colour; any other value is used as the colour index.
            if (colo == -1)
            {
                cadm.ActiveSettings.Color = cadm.ByLevelColor();
            }
            else
                cadm.ActiveSettings.Color = colo;
        }
        public static Level create_layer(string nam, string desc = "", int colo = -10, int st = -10, int we = -10)
        {
            bool modi = false;
            // An empty name becomes "ERR_layer" rather than failing.
            if (nam.Length == 0)
            {
                nam = "ERR_layer";
            }
            Level lel = cadm.ActiveDesignFile.Levels.Find(nam);
            if (lel == null)
            {
                lel = cadm.ActiveDesignFile.AddNewLevel(nam);
                lel.Description = desc;
                modi = true;
            }
            // An existing description is never overwritten; desc fills it only when blank.
            if (lel.Description == "" && desc != "")
            {
                lel.Description = desc;
                modi = true;
            }
            // -10 leaves a property unchanged, so create_layer("roads", "", 3) on an existing
            // level sets only colour 3.
            if (colo != -10)
            {
                lel.ElementColor = colo;
                modi = true;
            }
            if (we != -10)
            {
                lel.ElementLineWeight = we;
                modi = true;
            }
            if (st != -10)
            {
                lel.ElementLineStyle = cadm.ActiveDesignFile.LineStyles[st.ToString().Trim()];
                modi = true;
            }
            // Levels are rewritten only when something changed, so plain lookups write nothing.
            if (modi)
            {
                cadm.ActiveDesignFile.RewriteLevels();
            }
            return lel;
        }
        public static void del_all()
        {
            // Selects everything in the active model through key-ins, then deletes the selection.
            cadm.CadInputQueue.SendCommand("choose all", false);
            cadm.CadInputQueue.SendCommand("del", false);
        }
        public static Point3d get_text_userorigin(TextElement txt)
        {
            // Reads the text's UserOrigin property through a property handler.
            PropertyHandler propertyHandler = cadm.CreatePropertyHandler(txt);
            propertyHandler.SelectByAccessString("UserOrigin");
            return propertyHandler.GetValueAsPoint3d();
        }
        private static Matrix3d matrot(double rot)
        {
            // Builds a rotation about axis index 2 by the given angle.
            return cadm.Matrix3dFromAxisAndRotationAngle(2,rot);
        }
        public static DLong draw_text(double x, double y, string str, attrib symb, float he = 3, float rot = 0)
        {
            TextElement TextElm;
            Point3d TextPoint;
            TextPoint = new Point3d();
            TextPoint.X = x;
            TextPoint.Y = y;
            Matrix3d rotation = matrot(rot);
            TextElm = cadm.CreateTextElement1(null, str, ref TextPoint, ref rotation);
            // Width is set equal to height, so characters are square boxes of size he.
            TextElm.TextStyle.Height = he;
            TextElm.TextStyle.Width = he;
            TextElm.Level = create_layer(symb.levelname, symb.leveldesc);
            TextElm.Color = symb.color;
            // Sets the session's active weight to 1 by key-in; the attrib's weight and style are
            // not applied to the text.
            cadm.CadInputQueue.SendCommand("ACTIVE WEIGHT 1", false);
            cadm.ActiveModelReference.AddElement((_Element)TextElm);
            cadm.RedrawAllViews();
            // The ID is read after AddElement, when the element is in the model.
            return TextElm.ID;
        }
        public static DLong add_element(_Element elem)
        {
            cadm.ActiveModelReference.AddElement(elem);
           
            // Returns the ID after adding, so the caller can find the element later with
            // get_elem_byid.
            return elem.ID;
        }
        public static Point3d get_point()
        {
            run_command("place point");
            // Waits only for a data point or a reset; a reset returns the default point, which
            // looks the same as a real click at the origin.
            CadInputMessage cim = cadm.CadInputQueue.GetInput(MsdCadInputType.msdCadInputTypeDataPoint, MsdCadInputType.msdCadInputTypeReset);
            if (cim.InputType == MsdCadInputType.msdCadInputTypeDataPoint)
            {
                return cim.Point;
            }
            return new Point3d();
        }
        public static void flag_view(Point3d po, bool err = true)
        {
            EllipseElement eli = draw_circle(po.X, po.Y, 0.5);
            // Grows the circle's radius from 0 in steps of 0.3, pausing 20 ms each step, as a visual
            // pulse. The summed steps stay just below 3, so the last radius is about 3, not 2.7.
            for (double i = 0; i < 3; i += 0.3)
            {
                eli.PrimaryRadius = i;
                eli.SecondaryRadius = i;
                Thread.Sleep(20);
                eli.Rewrite();
                eli.Redraw();
            }
            if (err)
            {
                // With err true the pulsing circle is removed afterwards; otherwise it stays on
                // the "temp" level.
                cadm.ActiveModelReference.RemoveElement(eli as Element);
            }

        }
        public static void zoom_to_point(double x, double y, double te = 10)
        {
            myrect r = new myrect();
            // Builds a square of half-size te around the point: (100,50) with te 10 gives 90..110
            // by 40..60.
            r.x1 = x - te; r.y1 = y - te; r.x2 = x + te; r.y2 = y + te;
            zoom_rect(r);
        }
        public static void delete_elem(Element ele)
        {
            cadm.ActiveModelReference.RemoveElement(ele);
        }
        public static void run_command(string st)
        {
            cadm.CadInputQueue.SendCommand(st, false);
        }
        public static string open_file_prog(string fn)
        {
            try
            {
                // Opens the file invisibly and closes it at once, returning "" on success or the
                // exception text, which lets callers test whether a file opens.
                cadm.OpenDesignFileForProgram(fn, false).Close();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return "";
        }
        public static string open_file(string fn)
        {
            try
            {
                // Opens the file in the user interface, asking the user about V7 conversion; any
                // error comes back as its message text.
                cadm.OpenDesignFile(fn, false, MsdV7Action.msdV7ActionAskUser);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return "";
        }
        public static void set_pos(int lef, int top, int wi, int he)
        {
            // Moves and resizes the application's main window.
            cadm.TopPosition = top;
            cadm.LeftPosition = lef;
            cadm.Height = he;
            cadm.Width = wi;
        }
        public static void create_mymicro()
        {
            try
            {
                // Attaches to an already running instance registered under this ProgID; when none
                // is running the call throws, isok becomes false and cadm keeps its earlier value.
                cadm = (MicroStationDGN.Application)Marshal.GetActiveObject("MicroStationDGN.Application");
                isok = true;

            }
            catch (Exception ex)
            {
                isok = false;
            }
        }
    }
}
