/*
 * Defines a type constructed from an optional list that pairs stage indices with material data; it
 * exposes no members.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    public class StageMaterial
    {
        public StageMaterial(List<Tuple<int, MaterialData>> stage_and_material_data)
        {
            if (stage_and_material_data != null && stage_and_material_data.Any<Tuple<int, MaterialData>>())
            {
                foreach(Tuple<int,MaterialData> st_mat in stage_and_material_data)
                {

                }
            }
        }
    }
}
