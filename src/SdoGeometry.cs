namespace Geo
{
    /// <summary>
    /// An Oracle spatial geometry (SDO_GEOMETRY): type, coordinate system, element info and
    /// ordinates.
    /// </summary>
    public class SdoGeometry
    {
        public int Sdo_Gtype { get; set; }
        public int Sdo_Srid { get; set; }
        public decimal[] ElemArray { get; set; }
        public decimal[] OrdinatesArray { get; set; }
    }
}
