using System;
using devDept.Geometry;

namespace RFC
{
    /// <summary>
    /// How a plane's direction is given.
    /// </summary>
    public enum PlanarDirectionType
    {
        /// <summary>
        /// By dip and dip direction, from which the plane's normal follows.
        /// </summary>
        Normal,
    }

    /// <summary>
    /// The orientation of a plane by its dip and dip direction (degrees; x east, y north, z up).
    /// </summary>
    public class PlanarDirection
    {
        public PlanarDirectionType DirectionType { get; set; }

        public double Dip { get; set; }

        public double DipDirection { get; set; }

        /// <summary>
        /// The plane's upward unit normal: (sin dip sin dd, sin dip cos dd, cos dip).
        /// </summary>
        public Vector3D NormalDirection
        {
            get
            {
                double dip = Dip * Math.PI / 180.0;
                double dd = DipDirection * Math.PI / 180.0;
                return new Vector3D(Math.Sin(dip) * Math.Sin(dd), Math.Sin(dip) * Math.Cos(dd), Math.Cos(dip));
            }
        }

        public Vector3D getNormal()
        {
            return NormalDirection;
        }

        public PlanarDirection Clone()
        {
            return new PlanarDirection { DirectionType = DirectionType, Dip = Dip, DipDirection = DipDirection };
        }
    }
}
