/*
 * An immutable point with an integer ID, both set at construction; StressLocation extends it.
 */
using devDept.Geometry;

namespace RS3
{
    public class ProbeLocation
    {
        public ProbeLocation(Point3D centre, int id)
        {
            this.Centre = centre;
            this.ID = id;
        }
        public Point3D Centre
        {
            get;
            private set;
        }
        public int ID
        {
            get;
            private set;
        }
    }
}
