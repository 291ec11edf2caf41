// Stand-in for the app store's billing plugin: every purchase and restore answers unpaid (failed), a moment later, on the main thread.
using System;
using System.Collections;
using UnityEngine;

namespace Prime31
{
	public static class Store
	{
		/// <summary>How long the store's sheet takes to answer, in game seconds.</summary>
		public const float AnswerDelay = 0.5f;

		static AbstractManager manager;

		/// <summary>Asks the store to sell the product; the answer comes on a later frame.</summary>
		public static void Purchase(string productId, Action<bool> answer)
		{
			Ask("purchase", productId, answer);
		}

		/// <summary>Asks the store to restore an earlier purchase of the product; the answer comes on a later frame.</summary>
		public static void Restore(string productId, Action<bool> answer)
		{
			Ask("restore", productId, answer);
		}

		static void Ask(string request, string productId, Action<bool> answer)
		{
			Debug.Log("[Store] " + request + " " + productId);
			if (manager == null)
			{
				GameObject go = new GameObject("StoreManager");
				UnityEngine.Object.DontDestroyOnLoad(go);
				manager = go.AddComponent<AbstractManager>();
			}
			manager.StartCoroutine(Answer(request, productId, answer));
		}

		static IEnumerator Answer(string request, string productId, Action<bool> answer)
		{
			yield return new WaitForSeconds(AnswerDelay);
			Debug.Log("[Store] " + request + " " + productId + ": unpaid");
			answer(false);
		}
	}
}
