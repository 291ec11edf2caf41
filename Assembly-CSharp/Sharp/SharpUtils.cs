using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sharp
{
	/// <summary>
	/// The smallest and largest corner of a part's mesh bounds.
	/// </summary>
	public struct MinMax
	{
		public Vector3 Min;
		public Vector3 Max;
	}

	public static class Utils
	{
		public static string GetPlatformString()
		{
			return Application.platform.ToString();
		}

		/// <summary>
		/// Whole seconds since 1970-01-01 UTC.
		/// </summary>
		public static long UnixTimeStampUTC()
		{
			return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}

		public static bool IsPointOnCollider(Collider collider, Vector2 position, Camera camera)
		{
			RaycastHit hit;
			return collider.Raycast(camera.ScreenPointToRay(position), out hit, Mathf.Infinity);
		}

		/// <summary>
		/// The world point under the screen position, or Vector3.zero when the ray misses.
		/// </summary>
		public static Vector3 GetPointOnCollider(Collider collider, Vector2 position, Camera camera)
		{
			RaycastHit hit;
			if (collider.Raycast(camera.ScreenPointToRay(position), out hit, Mathf.Infinity))
				return hit.point;
			return Vector3.zero;
		}

		/// <summary>
		/// A filter that accepts the parts listed in PartFilters/key/value/partlist. The list is read
		/// on the first call; a missing list accepts nothing.
		/// </summary>
		public static PartIndexFilterDelegate MakeDrawerItemFilter(string key, string value)
		{
			List<object> parts = null;
			return delegate(string partID)
			{
				if (parts == null)
				{
					parts = new List<object>();
					TextAsset asset = Resources.Load("PartFilters/" + key + "/" + value + "/partlist", typeof(TextAsset)) as TextAsset;
					if (asset != null)
					{
						Dictionary<string, object> dict = MiniJSON.Json.Deserialize(asset.text) as Dictionary<string, object>;
						if (dict != null && dict.ContainsKey("Parts"))
							parts = dict["Parts"] as List<object>;
					}
				}
				return parts.Contains(partID);
			};
		}

		/// <summary>
		/// The first component of type T on a transform named name under the component's object,
		/// nearest levels first; null when there is none.
		/// </summary>
		public static T GetComponentByName<T>(Component parent, string name) where T : Component
		{
			Queue<Transform> queue = new Queue<Transform>();
			queue.Enqueue(parent.transform);
			while (queue.Count > 0)
			{
				Transform t = queue.Dequeue();
				foreach (Transform child in t)
				{
					if (child.name == name)
					{
						T found = child.GetComponent<T>();
						if (found != null)
							return found;
					}
					queue.Enqueue(child);
				}
			}
			return null;
		}

		public static string GetFirstFromSplit(string s, char separator)
		{
			return s.Split(separator)[0];
		}

		/// <summary>
		/// The mesh bounds of the part with this id in the default kit; zero when the part is unknown.
		/// </summary>
		public static MinMax GetBoundsForItemID(int itemID)
		{
			MinMax bounds = new MinMax();
			PartData data = Inventory.global.GetPartData(0, itemID);
			if (data != null)
			{
				bounds.Min = data.minBounds;
				bounds.Max = data.maxBounds;
			}
			else
				Debug.Log("No part data for item " + itemID);
			return bounds;
		}
	}
}
