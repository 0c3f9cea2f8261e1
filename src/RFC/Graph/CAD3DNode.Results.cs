using System;

namespace RFC
{
    public abstract partial class CAD3DNode
    {
        /// <summary>
        /// Makes room in the parent list for this many more parents, before they are added.
        /// </summary>
        protected void growParents(int count)
        {
            _parents.Capacity = Math.Max(_parents.Capacity, _parents.Count + count);
        }
    }
}
