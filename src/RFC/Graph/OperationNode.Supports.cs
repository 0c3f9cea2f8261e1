using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace RFC
{
    public abstract partial class PropertyApplicatorNode
    {
        /// <summary>
        /// The geometry the property sits on, one entry per piece made from the parents: the entity,
        /// its kind of sub-entity and the ids of the sub-entities it was made from.
        /// </summary>
        public IEnumerable<Tuple<Entity, EntityLevel, List<int>>> AppliedGeometry
        {
            get { throw new NotImplementedException("Supports, boundary conditions, joints and dynamics"); }
        }
    }
}
