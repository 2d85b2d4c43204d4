/*
 * Holds one building's configuration as settable properties: id, price, unlock and star lists,
 * exp, time, group, tool ids, menu style, move priority, size, capacity and asset bundle names.
 */
using System.Collections.Generic;

namespace Assets.Farm.Scripts.Config
{
	public class BuildingConfig
	{
		/// <summary>
		/// Creates the three lists empty, so a new config has no null lists until a setter replaces
		/// one.
		/// </summary>
		public BuildingConfig()
		{
			Price = new List<int>();
			Unlock = new List<int>();
			Star = new List<int>();
			IsNew = false;
		}

		public int Id { get; set; }
		public List<int> Price { get; set; }
		public List<int> Unlock { get; set; }
		public List<int> Star { get; set; }
		public int Exp { get; set; }
		public int Time { get; set; }
		public int Group { get; set; }
		public int Tool { get; set; }
		public int CleanTool { get; set; }
        public MenuStyle MenuStyle { get; set; }
        public int MovePriority { get; set; }
		public Point Size { get; set; }
		public int Capacity { get; set; }
		public bool IsNew { get; set; }
		public string Name { get; set; }
		public string AssetBundle { get; set; }
		public string IconAssetBundle { get; set; }
	}
}
