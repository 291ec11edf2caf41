using UnityEngine;

// Cancels out the target's rotation by applying its inverse
public class InvertCamera : MonoBehaviour{
	public Transform target;
	
	/// <summary>
	/// Target must be set, or the property access throws every frame. Only rotation is inverted,
	/// and position is left as it is.
	/// </summary>
	public virtual void Update(){
		transform.rotation=Quaternion.Inverse(target.rotation);
	}
}
