namespace stools
{
    /// <summary>
    /// The symbology an element is drawn with. The level name and description start empty, so a
    /// default attrib draws on "ERR_layer".
    /// </summary>
    public class attrib
    {
        public int color;
        public string levelname = "";
        public string leveldesc = "";
        // A line style, looked up by its text form.
        public int style;
        public int weight;
        public bool islock;
    }
}
