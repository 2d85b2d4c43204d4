/*
 * Describes a block by its prefab name and its grid size.
 */
namespace Assets.Farm.Scripts.Config
{
	public class BlockConfig
	{
		public string Prefab;
		public Point Size;
	}
}
