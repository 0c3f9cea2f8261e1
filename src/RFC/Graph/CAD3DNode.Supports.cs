using System.Collections.Generic;
using System.Linq;

namespace RFC
{
    public abstract partial class CAD3DNode
    {
        /// <summary>
        /// Adds every node below this one (children, their children…) to the set.
        /// </summary>
        public void CollectDescendants(HashSet<CAD3DNode> descendants)
        {
            foreach (CAD3DNode child in Children.Where(c => c != null))
            {
                if (descendants.Add(child))
                    child.CollectDescendants(descendants);
            }
        }
    }
}
