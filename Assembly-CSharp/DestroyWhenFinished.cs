/*
 * Destroys its game object when Finished runs while activate is false.
 */
using UnityEngine;

public class DestroyWhenFinished : MonoBehaviour {

	void Finished () {
		if (!((Animator)GetComponent(typeof(Animator))).GetBool("activate")) {
			Object.Destroy(this.gameObject);
		}
	}
}
