/*
 * Describes a barrier by its grid size and an associated tool id.
 */
namespace Assets.Farm.Scripts.Config
{
	public class BarrierConfig
	{
		public Point Size;
		public int ToolID;
	}
}
