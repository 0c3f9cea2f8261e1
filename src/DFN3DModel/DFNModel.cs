namespace DFN3DModel
{
    /// <summary>
    /// A discrete fracture network model.
    /// </summary>
    public class DFNModel
    {
        /// <summary>
        /// The parts of a fracture network that a tool model can be built from.
        /// </summary>
        public enum DFNPartType
        {
            Fractures,
            Traces,
            Intersections
        }
    }
}
