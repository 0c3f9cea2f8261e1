using devDept.Geometry;

namespace RFC
{
    /// <summary>
    /// How a direction is given: along a global axis or as a vector.
    /// </summary>
    public enum LinearDirectionType
    {
        X,
        Y,
        Z,
        Vector,
    }

    /// <summary>
    /// A direction the user gives, along an axis or as a vector; the vector is kept while an axis is
    /// chosen.
    /// </summary>
    public class LinearDirection : IXMLConvertible
    {
        public LinearDirectionType DirectionType { get; set; }

        public Vector3D Vector { get; set; } = new Vector3D(1, 0, 0);

        /// <summary>
        /// The direction as a unit vector.
        /// </summary>
        public Vector3D toVector()
        {
            Vector3D v;
            switch (DirectionType)
            {
                case LinearDirectionType.X: v = new Vector3D(1, 0, 0); break;
                case LinearDirectionType.Y: v = new Vector3D(0, 1, 0); break;
                case LinearDirectionType.Z: v = new Vector3D(0, 0, 1); break;
                default: v = new Vector3D(Vector.X, Vector.Y, Vector.Z); break;
            }
            v.Normalize();
            return v;
        }

        public void copyFrom(LinearDirection other)
        {
            DirectionType = other.DirectionType;
            Vector = new Vector3D(other.Vector.X, other.Vector.Y, other.Vector.Z);
        }

        public XObjectElement toXML(XObjectElement xDirection, XDocumentWithMetadata xDoc)
        {
            xDirection.Item("DirectionType", DirectionType);
            xDirection.Item("X", Vector.X);
            xDirection.Item("Y", Vector.Y);
            xDirection.Item("Z", Vector.Z);
            return xDirection;
        }

        public void fromXML(XObjectElement xDirection, XDocumentWithMetadata xDoc)
        {
            DirectionType = xDirection.Item("DirectionType", DirectionType);
            Vector = new Vector3D(xDirection.Item("X", Vector.X), xDirection.Item("Y", Vector.Y), xDirection.Item("Z", Vector.Z));
        }
    }
}
