namespace RFC
{
    /// <summary>
    /// A property that fills volumes of the model: a material, or the excavation that leaves a
    /// volume empty.
    /// </summary>
    public abstract class MaterialProperty : PropertyData
    {
    }

    /// <summary>
    /// The property of an excavated volume: its elements carry nothing.
    /// </summary>
    public class ExcavationMaterial : MaterialProperty
    {
    }
}
