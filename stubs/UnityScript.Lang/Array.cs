// Stand-in for UnityScript.Lang.Array: UnityScript's growable, untyped array.
using System.Collections.Generic;

namespace UnityScript.Lang
{
	public class Array
	{
		private readonly List<object> items = new List<object>();

		public Array()
		{
		}

		public Array(System.Array values)
		{
			foreach (object v in values)
				items.Add(v);
		}

		/// <summary>Setting a larger length pads with null; a smaller one drops the tail.</summary>
		public int length
		{
			get { return items.Count; }
			set
			{
				if (value < items.Count)
					items.RemoveRange(value, items.Count - value);
				while (items.Count < value)
					items.Add(null);
			}
		}

		/// <summary>Setting past the end grows the array to fit.</summary>
		public object this[int index]
		{
			get { return items[index]; }
			set
			{
				if (index >= items.Count)
					length = index + 1;
				items[index] = value;
			}
		}

		public static implicit operator Array(System.Array values)
		{
			return values == null ? null : new Array(values);
		}
	}
}
