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

        private Vector3D _vector = new Vector3D(1, 0, 0);

        /// <summary>
        /// The direction in effect: the chosen axis, or the user's vector when the type is Vector.
        /// Setting it sets the user's vector, which is kept while an axis is chosen.
        /// </summary>
        public Vector3D Vector
        {
            get
            {
                switch (DirectionType)
                {
                    case LinearDirectionType.X: return new Vector3D(1, 0, 0);
                    case LinearDirectionType.Y: return new Vector3D(0, 1, 0);
                    case LinearDirectionType.Z: return new Vector3D(0, 0, 1);
                    default: return _vector;
                }
            }
            set { _vector = value; }
        }

        /// <summary>
        /// The direction as a unit vector.
        /// </summary>
        public Vector3D toVector()
        {
            Vector3D e = Vector;
            var v = new Vector3D(e.X, e.Y, e.Z);
            v.Normalize();
            return v;
        }

        public void copyFrom(LinearDirection other)
        {
            DirectionType = other.DirectionType;
            _vector = new Vector3D(other._vector.X, other._vector.Y, other._vector.Z);
        }

        public XObjectElement toXML(XObjectElement xDirection, XDocumentWithMetadata xDoc)
        {
            xDirection.Item("DirectionType", DirectionType);
            xDirection.Item("X", _vector.X);
            xDirection.Item("Y", _vector.Y);
            xDirection.Item("Z", _vector.Z);
            return xDirection;
        }

        public void fromXML(XObjectElement xDirection, XDocumentWithMetadata xDoc)
        {
            DirectionType = xDirection.Item("DirectionType", DirectionType);
            _vector = new Vector3D(xDirection.Item("X", _vector.X), xDirection.Item("Y", _vector.Y), xDirection.Item("Z", _vector.Z));
        }
    }
}
