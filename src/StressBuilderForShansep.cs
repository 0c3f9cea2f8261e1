/*
 * Computes a vertical stress and total depth for one element at one stage from its first stress
 * location's boundary distance intervals. Each distinct interval adds its length times the largest
 * unit weight among the body-force-loaded materials on its leaves, optionally scaled by a
 * per-material factor. Configure(ShansepStrength) stores the settings and then runs the base
 * configuration. It must be called first, because the calculation reads the stored settings
 * whenever a material raises the interval's maximum unit weight.
 */
using System;
using System.Linq;
using EntityOperators;
using EntityOperators.Map;
using RFC;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace RS3
{
    public class StressBuilderForShansep : StressBuilder
    {
        private ShansepStrength shansepStrength;
        public StressBuilderForShansep(RS3Project project) : base(project)
        {
            
        }
        public void Configure(ShansepStrength shansepStrength)
        {
            this.shansepStrength = shansepStrength;
            Configure();
        }
        public void calc_vertical_stress_shansep(int eID, int stage_id, out double vertical_stress, out double totaldepth)
        {
            // Locations[eID] must have an entry for the element; FirstOrDefault handles an empty
            // list, which leaves both outputs zero.
            StressLocation src_locations = Locations[eID].FirstOrDefault<StressLocation>();

                vertical_stress = 0;
                totaldepth = 0;

            if (src_locations != null)
            {
                if (_project != null)
                {
                    Stage cur_stage = _project.Stages[stage_id];
    
                        // Each distinct interval key is visited once, even when several leaves
                        // share it.
                        foreach ( var boundary in src_locations.BoundaryDistance.Reverse.Select<IGrouping<Tuple<double, double>, int>, Tuple<double, double>>(v => { return v.Key; }))
                        {

                           MaterialData cur_mat = null;
                            double max_gamma = 0;
                            // Both values reset per interval. When the heaviest material has no
                            // factor entry, the factor from an earlier, lighter material in the
                            // same interval is kept.
                            double scale_factor = 1;
                            foreach (int leaf_id in src_locations.BoundaryDistance.Reverse[boundary])
                            {
                                cur_mat = _leaves[leaf_id].AppliedProperties[cur_stage] as MaterialData;
                                if (cur_mat != null)
                                {
                                    // Materials without body force loading add neither unit weight
                                    // nor factor.
                                    if (cur_mat.InitialConditions.InitialElementLoading != InitialElementLoading.BODY_FORCE_ONLY &&
                                        cur_mat.InitialConditions.InitialElementLoading != InitialElementLoading.BOTH_FIELD_AND_BODY)
                                    {
                                        continue;
                                    }
                                    if (cur_mat.InitialConditions.UnitWeight > max_gamma)
                                    {
                                        max_gamma = cur_mat.InitialConditions.UnitWeight;
                                        
                                        if (shansepStrength.UseMaterialDependantStress)
                                        {
                                            ShansepVerticalStressPoints identified_material = shansepStrength.VerticalStressPoints.Where(x => x.MaterialID == cur_mat.ID).FirstOrDefault();
                                            if (identified_material != null)
                                            {
                                                scale_factor = identified_material.VerticalStressFactor;
                                            }
                                        }
                                    }
                                }
                            }

                            // Added once per interval; e.g. length 2, gamma 18, factor 1 adds 36.
                            double length = (Math.Abs(boundary.Item2 - boundary.Item1));
                            vertical_stress += length * max_gamma * scale_factor;
                            // Depth grows by every interval's length even when no material
                            // contributed and the stress added is zero.
                            totaldepth += length;
                        }

                   
                }
            }
        }
    }
}
