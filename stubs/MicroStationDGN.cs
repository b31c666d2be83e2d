// Stand-in for MicroStation and its COM interop (MicroStationDGN). It is not the CAD program: it
// holds one in-memory design file, so that every call of the library runs, and notes what the
// host would show (key-ins, data points, resets, redraws, prompts) in Application.Journal.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MicroStationDGN
{
    public struct Point3d { public double X, Y, Z; }
    public struct Point2d { public double X, Y; }
    public struct DLong { public int High, Low; }
    public struct Range3d { public Point3d Low, High; }
    public struct Matrix3d { public int Axis; public double Angle; }

    public enum MsdElementType { msdElementTypeLine, msdElementTypeLineString, msdElementTypeShape, msdElementTypeTextNode, msdElementTypeComplexString, msdElementTypeComplexShape, msdElementTypeEllipse, msdElementTypeArc, msdElementTypeText }
    public enum MsdFillMode { msdFillModeNotFilled, msdFillModeUseActive }
    public enum MsdCadInputType { msdCadInputTypeAny, msdCadInputTypeDataPoint, msdCadInputTypeReset }
    public enum MsdMessageCenterPriority { msdMessageCenterPriorityNone, msdMessageCenterPriorityError, msdMessageCenterPriorityInfo }
    public enum MsdDesignFileFormat { msdDesignFileFormatDXF, msdDesignFileFormatV8 }
    public enum MsdV7Action { msdV7ActionAskUser }

    public class Application
    {
        const string progID = "MicroStationDGN.Application";
        /// <summary>The colour and weight that stand for "by level"; no real one takes it.</summary>
        public const int ByLevel = -2;
        public readonly List<string> Journal = new List<string>();
        public DesignFile ActiveDesignFile { get; private set; }
        public ModelReference ActiveModelReference { get { return ActiveDesignFile.Model; } }
        public readonly CadInputQueue CadInputQueue;
        public readonly MessageCenter MessageCenter = new MessageCenter();
        public readonly Settings ActiveSettings = new Settings();
        public readonly CommandState CommandState;
        public int TopPosition, LeftPosition, Height, Width;

        public Application()
        {
            ActiveDesignFile = new DesignFile(this, Path.GetFullPath("untitled.dgn"));
            CadInputQueue = new CadInputQueue(this);
            CommandState = new CommandState(CadInputQueue);
            stools.Marshal.RegisterActiveObject(progID, this);
        }
        /// <summary>
        /// Quit only removes the entry from stools.Marshal, so later attaching throws; MicroStation
        /// itself would close, while this object and its design file stay usable.
        /// </summary>
        public void Quit() { stools.Marshal.RevokeActiveObject(progID); }
        internal void Note(string line) { Journal.Add(line); }

        public int DLongComp(ref DLong a, ref DLong b) { return a.High != b.High ? a.High.CompareTo(b.High) : a.Low.CompareTo(b.Low); }
        public Point2d Point2dFromXY(double x, double y) { return new Point2d { X = x, Y = y }; }
        public double Point2dDistance(ref Point2d a, ref Point2d b) { return Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2)); }
        public Point3d Point3dFromXYZ(double x, double y, double z) { return new Point3d { X = x, Y = y, Z = z }; }
        public double Point3dDistance(ref Point3d a, ref Point3d b) { return Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2) + Math.Pow(a.Z - b.Z, 2)); }
        public Matrix3d Matrix3dFromAxisAndRotationAngle(int axis, double radians) { return new Matrix3d { Axis = axis, Angle = radians }; }

        /// <summary>
        /// The template is ignored here, as in the other Create methods, and fill modes are ignored
        /// too. New elements therefore get no level, colour or style from it, whereas MicroStation
        /// copies the template's symbology.
        /// </summary>
        public LineElement CreateLineElement1(Element template, ref Array vertices)
        {
            return new LineElement { Type = MsdElementType.msdElementTypeLineString, Points = vertices.Cast<Point3d>().ToArray() };
        }
        public LineElement CreateLineElement2(Element template, ref Point3d p1, ref Point3d p2)
        {
            return new LineElement { Type = MsdElementType.msdElementTypeLine, Points = new[] { p1, p2 } };
        }
        /// <summary>An open ring is closed by repeating its first vertex.</summary>
        public ShapeElement CreateShapeElement1(Element template, ref Array vertices, MsdFillMode fill)
        {
            List<Point3d> pts = vertices.Cast<Point3d>().ToList();
            if (!pts[0].Equals(pts[pts.Count - 1]))
            {
                pts.Add(pts[0]);
            }
            return new ShapeElement { Type = MsdElementType.msdElementTypeShape, Points = pts.ToArray() };
        }
        public ComplexShapeElement CreateComplexShapeElement1(ref Array chainables, MsdFillMode fill)
        {
            return new ComplexShapeElement { Type = MsdElementType.msdElementTypeComplexShape, Parts = chainables.Cast<_Element>().ToList() };
        }
        public ArcElement CreateArcElement3(Element template, ref Point3d p1, ref Point3d p2, ref Point3d p3)
        {
            return new ArcElement { Type = MsdElementType.msdElementTypeArc, Points = new[] { p1, p2, p3 } };
        }
        /// <summary>The circle through the three points.</summary>
        public EllipseElement CreateEllipseElement1(Element template, ref Point3d p1, ref Point3d p2, ref Point3d p3, MsdFillMode fill)
        {
            double d = 2 * (p1.X * (p2.Y - p3.Y) + p2.X * (p3.Y - p1.Y) + p3.X * (p1.Y - p2.Y));
            double s1 = p1.X * p1.X + p1.Y * p1.Y, s2 = p2.X * p2.X + p2.Y * p2.Y, s3 = p3.X * p3.X + p3.Y * p3.Y;
            Point3d c = Point3dFromXYZ((s1 * (p2.Y - p3.Y) + s2 * (p3.Y - p1.Y) + s3 * (p1.Y - p2.Y)) / d,
                (s1 * (p3.X - p2.X) + s2 * (p1.X - p3.X) + s3 * (p2.X - p1.X)) / d, p1.Z);
            double r = Point3dDistance(ref c, ref p1);
            return new EllipseElement { Type = MsdElementType.msdElementTypeEllipse, Center = c, PrimaryRadius = r, SecondaryRadius = r };
        }
        public TextElement CreateTextElement1(Element template, string text, ref Point3d origin, ref Matrix3d rotation)
        {
            return new TextElement { Type = MsdElementType.msdElementTypeText, Text = text, Origin = origin, Rotation = rotation };
        }
        /// <summary>A new shape on the range of the smallest candidate whose range holds the point.</summary>
        public _Element GetFloodBoundary(ref Array candidates, View view, ref Point3d point, int option, bool keep, double gap, MsdFillMode fill)
        {
            Point3d p = point;
            Range3d r = candidates.Cast<_Element>().Select(e => e.Range).Where(g => _Element.Holds(g, p))
                .OrderBy(g => (g.High.X - g.Low.X) * (g.High.Y - g.Low.Y)).First();
            Array ring = new[] { r.Low, Point3dFromXYZ(r.Low.X, r.High.Y, 0), r.High, Point3dFromXYZ(r.High.X, r.Low.Y, 0) };
            return CreateShapeElement1(null, ref ring, fill);
        }
        /// <summary>
        /// Redraws only add a line to Journal; nothing is drawn.
        /// </summary>
        public void RedrawAllViews() { Note("redraw all views"); }
        public void SetCExpressionValue(string expression, object value, string application) { Note("set " + expression + " = " + value + " in " + application); }
        public void ShowPrompt(string text) { Note("prompt " + text); }
        public void ShowCommand(string text) { Note("command " + text); }
        public int ByLevelColor() { return ByLevel; }
        public int ByLevelLineWeight() { return ByLevel; }
        public LineStyle ByLevelLineStyle() { return new LineStyle { Name = "ByLevel" }; }
        public PropertyHandler CreatePropertyHandler(_Element element) { return new PropertyHandler { element = element }; }
        public DesignFile OpenDesignFile(string path, bool readOnly, MsdV7Action v7Action)
        {
            return ActiveDesignFile = OpenDesignFileForProgram(path, readOnly);
        }
        /// <summary>The stand-in reads no design file: an existing one opens empty.</summary>
        public DesignFile OpenDesignFileForProgram(string path, bool readOnly)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Cannot open design file " + path, path);
            }
            return new DesignFile(this, Path.GetFullPath(path));
        }
    }

    public class Settings
    {
        public Level Level;
        public LineStyle LineStyle;
        public int LineWeight, Color;
        public bool FenceClip, FenceOverlap, FenceVoid;
    }

    public class CommandState
    {
        readonly CadInputQueue queue;
        internal CommandState(CadInputQueue queue) { this.queue = queue; }
        public void StartDefaultCommand() { queue.picking = false; }
    }

    public class CadInputMessage
    {
        public MsdCadInputType InputType;
        public Point3d Point;
    }

    public class CadInputQueue
    {
        readonly Application app;
        internal bool picking;
        /// <summary>What the user enters next, in order.</summary>
        public readonly List<CadInputMessage> UserInputs = new List<CadInputMessage>();
        internal CadInputQueue(Application app) { this.app = app; }

        public void UserInput(MsdCadInputType type, double x = 0, double y = 0)
        {
            UserInputs.Add(new CadInputMessage { InputType = type, Point = app.Point3dFromXYZ(x, y, 0) });
        }
        /// <summary>A Reset when no input of an asked type is queued.</summary>
        public CadInputMessage GetInput(params MsdCadInputType[] types)
        {
            // MicroStation waits until the user gives input of an asked type. This stub never
            // waits: it takes the first matching message queued by UserInput and removes it.
            CadInputMessage m = UserInputs.FirstOrDefault(i => types.Contains(MsdCadInputType.msdCadInputTypeAny) || types.Contains(i.InputType));
            UserInputs.Remove(m);
            return m ?? new CadInputMessage { InputType = MsdCadInputType.msdCadInputTypeReset };
        }
        public void SendCommand(string keyin, bool literal)
        {
            // Unlike MicroStation, which runs any key-in, only choose none, choose all, choose
            // element, del and reference detach all change state here. Every key-in is journaled,
            // and any key-in other than choose none, choose all or one starting with powerselector
            // sets picking to whether it is choose element.
            app.Note("key-in " + keyin);
            ModelReference model = app.ActiveModelReference;
            string k = keyin.ToLowerInvariant();
            if (k == "choose none")
            {
                model.Selection.Clear();
            }
            else if (k == "choose all")
            {
                model.Selection = model.Elements.Where(e => e.IsGraphical).ToList();
            }
            else if (!k.StartsWith("powerselector "))
            {
                picking = k == "choose element";
            }
            if (k == "del")
            {
                model.Selection.ForEach(model.RemoveElement);
                model.Selection.Clear();
            }
            if (k == "reference detach all")
            {
                model.Attachments.Clear();
            }
        }
        /// <summary>While picking, selects the elements whose range holds the point.</summary>
        public void SendDataPoint(Point3d point, int view)
        {
            app.Note("data point " + point.X + "," + point.Y + "," + point.Z + " view " + view);
            ModelReference model = app.ActiveModelReference;
            // Here a data point does nothing but select, and only after a choose element key-in;
            // it matches by element range rather than geometry. MicroStation would hand it to the
            // active command.
            if (picking)
            {
                model.Selection.AddRange(model.Elements.Where(e => e.IsGraphical && _Element.Holds(e.Range, point) && !model.Selection.Contains(e)));
            }
        }
        public void SendReset() { app.Note("reset"); }
    }

    public class MessageEntry
    {
        public string Message, Details;
        public MsdMessageCenterPriority Priority;
    }

    public class MessageCenter
    {
        readonly List<MessageEntry> entries = new List<MessageEntry>();
        /// <summary>The newest message goes to index 0.</summary>
        public void AddMessage(string message, string details, MsdMessageCenterPriority priority, bool openAlertBox)
        {
            entries.Insert(0, new MessageEntry { Message = message, Details = details, Priority = priority });
        }
        public MessageEntry GetMessage(int index) { return entries[index]; }
    }

    public class DesignFile
    {
        public readonly string FullName;
        public string Name { get { return Path.GetFileName(FullName); } }
        public readonly Levels Levels = new Levels();
        public readonly Views Views;
        public readonly LineStyles LineStyles = new LineStyles();
        public readonly Fence Fence;
        internal readonly ModelReference Model;

        internal DesignFile(Application app, string fullName)
        {
            FullName = fullName;
            Model = new ModelReference(app);
            Views = new Views(app);
            Fence = new Fence(Model);
        }
        public Level AddNewLevel(string name)
        {
            Level level = new Level { Name = name };
            Levels.all.Add(level);
            return level;
        }
        /// <summary>Levels live in memory here: there is nothing to write.</summary>
        public void RewriteLevels() { }
        /// <summary>A plain text file: the format, then a line per element with its type and level.</summary>
        public void SaveAs(string path, bool overwrite, MsdDesignFileFormat format)
        {
            if (File.Exists(path) && !overwrite)
            {
                throw new IOException(path + " exists");
            }
            File.WriteAllLines(path, new[] { format.ToString() }.Concat(Model.Elements.Select(e => e.Type + " " + (e.Level == null ? "" : e.Level.Name))));
        }
        /// <summary>
        /// Close does nothing here, and the file stays the active one.
        /// </summary>
        public void Close() { }
    }

    public class Level
    {
        public string Name, Description = "";
        public bool IsDisplayed = true;
        public int ElementColor, ElementLineWeight;
        public LineStyle ElementLineStyle;
    }

    public class Levels
    {
        internal readonly List<Level> all = new List<Level>();
        public int Count { get { return all.Count; } }
        /// <summary>1-based.</summary>
        public Level this[int index] { get { return all[index - 1]; } }
        public Level Find(string name) { return all.FirstOrDefault(l => l.Name == name); }
    }

    public class LineStyle { public string Name; }

    public class LineStyles
    {
        /// <summary>The file's styles in order: the numbered ones 0 to 7.</summary>
        readonly string[] names = Enumerable.Range(0, 8).Select(i => i.ToString()).ToArray();
        /// <summary>A string key names a style; an integer key is its 1-based position.</summary>
        public LineStyle this[object key] { get { return new LineStyle { Name = key as string ?? names[(int)key - 1] }; } }
    }

    public class View
    {
        readonly Application app;
        readonly int number;
        internal View(Application app, int number) { this.app = app; this.number = number; }
        public void Redraw() { app.Note("redraw view " + number); }
        /// <summary>
        /// allViews is ignored; the view is not changed, only journaled.
        /// </summary>
        public void Fit(bool allViews) { app.Note("fit view " + number); }
    }

    public class Views
    {
        readonly View[] views;
        internal Views(Application app) { views = Enumerable.Range(1, 8).Select(i => new View(app, i)).ToArray(); }
        /// <summary>1-based.</summary>
        public View this[int index] { get { return views[index - 1]; } }
    }

    public class Fence
    {
        readonly ModelReference model;
        _Element shape;
        internal Fence(ModelReference model) { this.model = model; }
        public void DefineFromElement(View view, _Element element) { shape = element; }
        /// <summary>
        /// Draw displays nothing in this stub.
        /// </summary>
        public void Draw() { }
        /// <summary>The model's elements whose ranges overlap the fence element's range.</summary>
        public ElementEnumerator GetContents(bool inside, bool overlap)
        {
            // inside and overlap are ignored, and overlap is judged on ranges only. An element
            // whose range meets the fence's range but whose shape lies outside it is still
            // returned.
            Range3d f = shape.Range;
            return new ElementEnumerator(model.Elements.Where(e => _Element.Overlaps(e.Range, f)));
        }
    }

    public class Attachments : List<string>
    {
        public void AddCoincident(string file, string model, string logicalName, string description, bool nested) { Add(file); }
    }

    public class ElementScanCriteria
    {
        List<Level> levels;
        List<MsdElementType> types;
        public void ExcludeAllLevels() { levels = new List<Level>(); }
        public void IncludeLevel(Level level) { levels.Add(level); }
        public void ExcludeAllTypes() { types = new List<MsdElementType>(); }
        public void IncludeType(MsdElementType type) { types.Add(type); }
        internal bool Accepts(_Element e) { return (levels == null || levels.Contains(e.Level)) && (types == null || types.Contains(e.Type)); }
    }

    public class ModelReference
    {
        internal readonly Application App;
        int lastID;
        public readonly List<_Element> Elements = new List<_Element>();
        public List<_Element> Selection = new List<_Element>();
        public readonly Attachments Attachments = new Attachments();
        internal ModelReference(Application app) { App = app; }

        /// <summary>Gives the element the next ID.</summary>
        public void AddElement(_Element element)
        {
            element.ID = new DLong { Low = ++lastID };
            element.Model = this;
            Elements.Add(element);
        }
        public void RemoveElement(_Element element) { Elements.Remove(element); }
        public _Element GetLastValidGraphicalElement() { return Elements.LastOrDefault(e => e.IsGraphical); }
        public _Element GetElementByID(ref DLong id)
        {
            DLong wanted = id;
            return Elements.First(e => e.ID.High == wanted.High && e.ID.Low == wanted.Low);
        }
        public ElementEnumerator GetSelectedElements() { return new ElementEnumerator(Selection); }
        public ElementEnumerator Scan(ElementScanCriteria criteria) { return new ElementEnumerator(Elements.Where(e => e.IsGraphical && criteria.Accepts(e))); }
    }

    /// <summary>Walks a copy taken when it is made.</summary>
    public class ElementEnumerator
    {
        readonly List<_Element> items;
        int index = -1;
        internal ElementEnumerator(IEnumerable<_Element> items) { this.items = items.ToList(); }
        public bool MoveNext() { return ++index < items.Count; }
        public _Element Current { get { return items[index]; } }
    }

    public class PropertyHandler
    {
        internal _Element element;
        string access;
        public void SelectByAccessString(string accessString) { access = accessString; }
        public Point3d GetValueAsPoint3d()
        {
            if (access != "UserOrigin")
            {
                throw new ArgumentException("no point property " + access);
            }
            return ((TextElement)element).Origin;
        }
    }

    public class _Element
    {
        internal ModelReference Model;
        internal Point3d[] Points = new Point3d[0];
        public DLong ID;
        public MsdElementType Type { get; internal set; }
        public Level Level;
        public int Color, LineWeight;
        public LineStyle LineStyle;
        public bool IsLocked, IsGraphical = true;

        internal virtual IEnumerable<Point3d> Extent { get { return Points; } }
        public Range3d Range
        {
            get
            {
                List<Point3d> e = Extent.ToList();
                return new Range3d
                {
                    Low = new Point3d { X = e.Min(p => p.X), Y = e.Min(p => p.Y), Z = e.Min(p => p.Z) },
                    High = new Point3d { X = e.Max(p => p.X), Y = e.Max(p => p.Y), Z = e.Max(p => p.Z) }
                };
            }
        }
        internal static bool Holds(Range3d r, Point3d p) { return r.Low.X <= p.X && p.X <= r.High.X && r.Low.Y <= p.Y && p.Y <= r.High.Y; }
        internal static bool Overlaps(Range3d a, Range3d b) { return a.Low.X <= b.High.X && b.Low.X <= a.High.X && a.Low.Y <= b.High.Y && b.Low.Y <= a.High.Y; }
        /// <summary>
        /// Rewrite only journals, since field changes are already live in memory; MicroStation
        /// writes the changed element back to the design file.
        /// </summary>
        public void Rewrite() { Model.App.Note("rewrite element " + ID.Low); }
        public void Redraw() { Model.App.Note("redraw element " + ID.Low); }
        public LineElement AsLineElement { get { return this as LineElement; } }
        public ShapeElement AsShapeElement { get { return this as ShapeElement; } }
        public ComplexElement AsComplexElement { get { return this as ComplexElement; } }
        public TextElement AsTextElement { get { return this as TextElement; } }
    }

    public class Element : _Element { }

    public class ChainableElement : Element { }

    public class LineElement : ChainableElement
    {
        public Array GetVertices() { return Points.ToArray(); }
        public Point3d StartPoint { get { return Points[0]; } }
        public Point3d EndPoint { get { return Points[Points.Length - 1]; } }
        public ChainableElement AsChainableElement { get { return this; } }
    }

    public class ShapeElement : Element
    {
        public Array GetVertices() { return Points.ToArray(); }
        public int VerticesCount { get { return Points.Length; } }
        /// <summary>1-based.</summary>
        public Point3d get_Vertex(int index) { return Points[index - 1]; }
    }

    public class ComplexElement : Element
    {
        internal List<_Element> Parts;
        internal override IEnumerable<Point3d> Extent { get { return Parts.SelectMany(p => p.Extent); } }
        public ElementEnumerator GetSubElements() { return new ElementEnumerator(Parts); }
    }

    public class ComplexShapeElement : ComplexElement { }

    public class TextNodeElement : ComplexElement
    {
        public TextNodeElement(params TextElement[] lines)
        {
            Type = MsdElementType.msdElementTypeTextNode;
            Parts = lines.ToList<_Element>();
        }
    }

    public class ArcElement : Element { }

    public class EllipseElement : Element
    {
        public Point3d Center;
        public double PrimaryRadius, SecondaryRadius;
        internal override IEnumerable<Point3d> Extent
        {
            get
            {
                yield return new Point3d { X = Center.X - PrimaryRadius, Y = Center.Y - SecondaryRadius, Z = Center.Z };
                yield return new Point3d { X = Center.X + PrimaryRadius, Y = Center.Y + SecondaryRadius, Z = Center.Z };
            }
        }
    }

    public class TextStyle { public double Height, Width; }

    public class TextElement : Element
    {
        public string Text;
        public Point3d Origin;
        public Matrix3d Rotation;
        public readonly TextStyle TextStyle = new TextStyle();
        internal override IEnumerable<Point3d> Extent
        {
            get { return new[] { Origin, new Point3d { X = Origin.X + TextStyle.Width * Text.Length, Y = Origin.Y + TextStyle.Height, Z = Origin.Z } }; }
        }
    }
}
