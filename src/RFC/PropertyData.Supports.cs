using System;

namespace RFC
{
    public partial class PropertyData : ICloneable
    {
        /// <summary>
        /// A copy of the property with the same values (the values themselves are shared).
        /// </summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }
}
