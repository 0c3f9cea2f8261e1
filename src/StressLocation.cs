/*
 * A probe point with boundary distance intervals linked to leaf IDs in a many-to-many map, an
 * optional nearest ponded water hit (load node UID, hit point, triangle vertices), and a Total
 * summed from the intervals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;

namespace RS3
{
    public class StressLocation : ProbeLocation
    {
        public StressLocation(Point3D centre, int id) : base(centre, id)
        {
            BoundaryDistance = new MtoN<int, Tuple<double, double>>();
            NearestPondedWaterLoad = null;
        }
        public double Total
        {
            get;
            private set;
        }
        public MtoN<int, Tuple<double, double>> BoundaryDistance
        {
             get;
            private set;
        }
        public Tuple<String, Point3D, List<Point3D>> NearestPondedWaterLoad
        {
            get;
            set;
        }
        public void UpdateTotal()
        {
            // If Reverse is null, Total keeps its previous value. Otherwise it restarts at zero
            // and sums absolute lengths, so intervals (0,2) and (2,5) give 5.
            if (BoundaryDistance.Reverse != null )
            {
                Total = 0;
                var BoundaryDistances = BoundaryDistance.Reverse.Select<IGrouping<Tuple<double, double>, int>, Tuple<double, double>>(v => { return v.Key; });
                int length = BoundaryDistances.Count();
                for (int i = 0; i < length; i++)
                {
                    this.Total += Math.Abs(BoundaryDistances.ElementAt(i).Item2 - BoundaryDistances.ElementAt(i).Item1);
                    
                }
            }
        }
        public bool CheckDistance(double input)
        {
            UpdateTotal();
            // Exact floating point equality, so a sum that differs only by rounding fails.
            return Total == input;
        }
    }
}
