
/*
 * Maps each listed material type to a fixed count of result comparison measures.
 */
namespace RS3
{
	public partial class ResultsForStage
	{

		public int getNumResultsComparisonMeasures(Results.Material mat)
		{
			int r = 0;

			// Any material without a case leaves r at 0, so callers get zero measures for it.
			switch (mat)
			{
				case Results.Material.SOLIDS: r = 47; break; // assumes we do not need material weight
				case Results.Material.SPRINGS: r = 4; break;
				case Results.Material.LINERS: r = 17; break;
				case Results.Material.JOINTS: r = 8; break;
				case Results.Material.BOLTS: r = 18; break;
				case Results.Material.BEAMS: r = 17; break;
			}
			return r;
		}
	}
}
