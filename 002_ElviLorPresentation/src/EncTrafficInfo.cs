/*
 * Traffic info object whose path is set through two chainable overloads that return the same
 * instance.
 */
namespace ElviLorPresentation
{

    public class EncTrafficInfo : EncObject
    {

        public EncTrafficInfo()
        {
            this.isText = false;
            this.isLine = false;
        }

        public EncTrafficInfo SetPath(System.Collections.Generic.List<System.Windows.Point> points)
        {
            // ToArray copies the list, so later changes to the list do not reach this object; the
            // params overload keeps the array it is given.
            this.points = points.ToArray();
            return this;
        }

        public EncTrafficInfo SetPath(params System.Windows.Point[] points)
        {
            this.points = points;
            return this;
        }

        public bool isText;

        public bool isLine;

        public short gap;

        private System.Windows.Point[] points;






    }

}
