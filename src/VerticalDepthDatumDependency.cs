namespace RS3
{
    /// <summary>
    /// Displays A, B, C and D inputs for distribution that depends on vertical depth
    /// The calculation is the same as HorizontalDepthDatumDependency
    /// </summary>
    public class VerticalDepthDatumDependency    : HorizontalDepthDatumDependency
    {

    }
}
