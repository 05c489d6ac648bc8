/*
 * Holds layout settings: orientation, column and row limits, custom-layout flag.
 */
namespace QuateVia.ingame
{
    public class LayoutParameter
    {
        public LayoutOrientation orientation;
        public int maxColumns;
        public int maxRows;
        public bool customLayout;

        public LayoutParameter() { }
    }
}
