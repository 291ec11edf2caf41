// Stand-in for UnityEngine.KeyCode: the keys the game and the player use, with Unity's values and input names.
using System;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276
	}

	static class KeyCodeNames
	{
		// The names Input.GetKey(string) takes, as in Unity's input manager.
		public static KeyCode Parse(string name)
		{
			switch (name)
			{
				case "backspace": return KeyCode.Backspace;
				case "tab": return KeyCode.Tab;
				case "return": return KeyCode.Return;
				case "escape": return KeyCode.Escape;
				case "space": return KeyCode.Space;
				case "delete": return KeyCode.Delete;
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "right": return KeyCode.RightArrow;
				case "left": return KeyCode.LeftArrow;
			}
			if (name != null && name.Length == 1 && ((name[0] >= 'a' && name[0] <= 'z') || (name[0] >= '0' && name[0] <= '9')))
				return (KeyCode)(name[0] >= 'a' ? name[0] : name[0] - '0' + (int)KeyCode.Alpha0);
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}
	}
}
