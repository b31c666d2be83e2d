namespace stools
{
    /// <summary>
    /// A rectangle by two corners. isdef is true only once both corners are known.
    /// </summary>
    public class myrect
    {
        public double x1, y1, x2, y2;
        public bool isdef;
    }
}
