using System;
using System.IO;
using System.Linq;
using Geo;
using MicroStationDGN;
using stools;

namespace example
{
    class Program
    {
        static void Main()
        {
            // MicroStation's part: the stand-in starts, as the CAD program would before a caller
            // attaches.
            Application microstation = new Application();

            mymicro.create_mymicro();
            if (!mymicro.isok)
            {
                Console.WriteLine("No MicroStation is running.");
                return;
            }
            attrib symb = new attrib { color = 3, levelname = "parcels", leveldesc = "Parcel boundaries", weight = 2 };
            DLong id = mymicro.draw_rect(535000, 3949500, 535100, 3949550, symb);
            mymicro.draw_text(535010, 3949520, "Parcel 12", symb, 5);
            // The cast assumes that get_elem_byid returns the element drawn by draw_rect as a
            // ShapeElement; any other element type throws InvalidCastException here.
            ShapeElement rect = (ShapeElement)mymicro.get_elem_byid(id);
            Console.WriteLine("rectangle " + id.Low + " on level " + rect.Level.Name + ", text on level " + mymicro.get_last_elem().Level.Name);

            Range3d buffered = mymicro.get_buffer(rect, 5).Range;
            Console.WriteLine("buffered by 5: " + (buffered.High.X - buffered.Low.X) + " x " + (buffered.High.Y - buffered.Low.Y));

            // A ShapeElement's GetVertices builds its Array from Point3d values, so the cast to
            // Point3d[] holds.
            SdoGeometry geom = mygeo.micro2poly((Point3d[])rect.GetVertices(), 39);
            Console.WriteLine("gtype " + geom.Sdo_Gtype + ", srid " + geom.Sdo_Srid + ", elem array " + string.Join(",", geom.ElemArray));
            Console.WriteLine("first ordinates " + string.Join(", ", geom.OrdinatesArray.Take(4).Select(o => Math.Round(o, 6))));

            string dxf = Path.Combine(Path.GetTempPath(), "example.dxf");
            mymicro.exp_dxf(dxf);
            Console.WriteLine("exported " + dxf + ": " + string.Join(" | ", File.ReadAllLines(dxf)));

            mymicro.sms("Parcel 12 drawn", "INFO");
            Console.WriteLine("last message: " + mymicro.get_last_msg());
            microstation.Quit();
        }
    }
}
