/*
 * Declares a Unity component whose Start hook runs once and does nothing.
 */
using UnityEngine;

public class Test : MonoBehaviour {
	public virtual void Start() {
	}
}
