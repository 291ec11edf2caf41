// Stand-in for UnityEngine.LayerMask: a bit mask of layers and the layer name table the player fills.
namespace UnityEngine
{
	public struct LayerMask
	{
		/// <summary>The name of each of the 32 layers ("" for unnamed ones).</summary>
		public static string[] layerNames = NewTable();

		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < layerNames.Length; i++)
				if (layerNames[i] == layerName && !string.IsNullOrEmpty(layerName)) return i;
			return -1;
		}

		public static string LayerToName(int layer)
		{
			return layer >= 0 && layer < layerNames.Length ? layerNames[layer] ?? "" : "";
		}

		static string[] NewTable()
		{
			var names = new string[32];
			for (int i = 0; i < names.Length; i++) names[i] = "";
			// Unity's built-in layers.
			names[0] = "Default";
			names[1] = "TransparentFX";
			names[2] = "Ignore Raycast";
			names[4] = "Water";
			names[5] = "UI";
			return names;
		}
	}
}
