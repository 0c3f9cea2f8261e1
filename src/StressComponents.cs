/*
 * One stress result for a node at a stage: six tensor components, two values named kh1 and kh2,
 * two locked-in values, a direction point and a reset flag.
 */
using devDept.Geometry;

namespace RS3
{
    public class StressComponents
    {
        public int NodeID;
        public int StageID;
        public double sigxx;
        public double sigyy;
        public double sigzz;
        public double sigxy;
        public double sigyz;
        public double sigxz;
        public double kh1;
        public double kh2;
        public double lockedIn1; // locked-in sigma1
        public double lockedIn2; // locked-in sigma2
        public Point3D H1Vector;
        public bool StageReset;
        public StressComponents()
        {
            // -1 marks an unassigned node and stage; InitialFieldStressBuilder sets both before
            // storing the result.
            this.NodeID = -1;
            this.StageID = -1;
            this.sigxx = 0.0;
            this.sigyy = 0.0;
            this.sigzz = 0.0;
            this.sigxy = 0.0;
            this.sigyz = 0.0;
            this.sigxz = 0.0;
            this.kh1 = 0.0;
            this.kh2 = 0.0;
            this.lockedIn1 = 0.0;
            this.lockedIn2 = 0.0;
            this.H1Vector = new Point3D(0, 0, 0);
            this.StageReset = false;
        }

        /// <summary>
        /// Copies every field. H1Vector gets a new Point3D so the two instances do not share it;
        /// other must be non-null.
        /// </summary>
        public void Copy(StressComponents other)
        {
            this.NodeID = other.NodeID;
            this.StageID = other.StageID;
            this.sigxx = other.sigxx;
            this.sigyy = other.sigyy;
            this.sigzz = other.sigzz;
            this.sigxy = other.sigxy;
            this.sigyz = other.sigyz;
            this.sigxz = other.sigxz;
            this.kh1 = other.kh1;
            this.kh2 = other.kh2;
            this.lockedIn1 = other.lockedIn1;
            this.lockedIn2 = other.lockedIn2;
            this.H1Vector = new Point3D(other.H1Vector.X, other.H1Vector.Y, other.H1Vector.Z);
            this.StageReset = other.StageReset;
        }
    }
}
