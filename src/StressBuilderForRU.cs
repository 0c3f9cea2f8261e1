using System.Linq;
using EntityOperators;
using EntityOperators.Map;
using RFC;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace RS3
{
    /// <summary>
    /// Stress builder whose material per stage comes from the geometry node's applied properties
    /// rather than from node data.
    /// </summary>
    public class StressBuilderForRU : StressBuilder
    {
        public StressBuilderForRU(RS3Project project) : base(project)
        {

        }

        /// <summary>
        /// Returns null when the material is missing or its initial element loading excludes body
        /// force; callers must treat null as "no stress for this node".
        /// </summary>
        protected override StressComponents calculate(StressLocation location, NodeData node_data, MaterialData material, bool explicit_ground_surface_control)
        {
            StressComponents calc = null;
            if (material != null)
            {
                if (material.InitialConditions.InitialElementLoading == InitialElementLoading.BODY_FORCE_ONLY ||
                    material.InitialConditions.InitialElementLoading == InitialElementLoading.BOTH_FIELD_AND_BODY)
                {
                    // Any field stress type other than gravity yields zeroed components, so every
                    // node still gets an entry.
                    if (_project.FldStress.StressType == FieldStress.FieldStressType.FIELD_STRESS_GRAVITY)
                    {
                        calc = gravity_stress(location, node_data, material, explicit_ground_surface_control);
                    }
                    else
                    {
                        /*we need to set up an empty calc because for shansep, we don't neccessarily have any locked in stress to write initially,
                         * but we still need to make sure that each value for node_data gets "calculated".*/
                        calc = new StressComponents();
                    }
                }
            }
            return calc;
        }
       
        /*With RU, the material is taken from the geometry's node for the given stage*/
        protected override bool getMaterial(GeometryNode gn, Stage stg, out MaterialData mat)
        {
            mat = null;
            if (gn != null && stg != null)
            {
                // The assignment inside the comparison both fills the out value and reports
                // whether the stage carried a MaterialData.
                return (mat = gn.AppliedProperties[stg] as MaterialData) != null;
            }
            return false;
        }
    }
}
