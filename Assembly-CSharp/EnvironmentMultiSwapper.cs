/*
 * Shows and hides a set of prefabs, listed by Resources path in objectList, according to the bit
 * mask in objectActive. ActivateIndex and DeactivateIndex set or clear one bit and pass the new
 * mask to SetField, which acts only on bits that changed. An added bit instantiates the prefab
 * under holder if needed and may animate it in and pan the editor camera to it; a removed bit
 * animates it out or destroys it. Start must run first, because it sizes the instance array.
 */
using UnityEngine;

public class EnvironmentMultiSwapper : MonoBehaviour {

	public Transform holder;
	private GameObject[] sourceObjects;

	public int objectActive;
	public string[] objectList;

	// Use this for initialization
	void Start ()
	{
		this.sourceObjects = new GameObject[objectList.Length];
	}

	public int ActivateIndex (int index, bool instant)
	{
		// index & 31 keeps the shift in range; e.g. index 2 on mask 1 gives 5.
		this.SetField(this.objectActive | (1 << (index & 31)), instant);
		return this.objectActive;
	}

	public int DeactivateIndex (int index, bool instant)
	{
		this.SetField(this.objectActive & ~(1 << (index & 31)), instant);
		return this.objectActive;
	}

	public void SetField (int field, bool instant, bool focus)
	{
		// XOR leaves only the changed bits: mask 6 going to field 3 gives diff 5, which adds index
		// 0 and removes index 2. Bits at or past objectList.Length are skipped but still stored.
		int diff = this.objectActive ^ field;
		for (int i = 0 ; i < 32 ; ++i) if ((diff & (1 << (i & 31))) != 0 && i < objectList.Length) {
			if ((field & (1 << (i & 31))) != 0) { // add


				// Unity's null test also treats a destroyed instance as missing, so it is created
				// again.
				if (!this.sourceObjects[i]) {
					GameObject instance = Object.Instantiate(Resources.Load(objectList[i], typeof(GameObject))) as GameObject;
					// The local transform is saved and restored around parenting, so the prefab
					// keeps its own local values under holder.
					Vector3 pos = instance.transform.localPosition;
					Quaternion rotation = instance.transform.localRotation;
					Vector3 scale = instance.transform.localScale;
					instance.transform.parent = holder.transform;
					instance.transform.localScale = scale;
					instance.transform.localRotation = rotation;
					instance.transform.localPosition = pos;
					this.sourceObjects[i] = instance;
									
					EnvironmentController controller = (EnvironmentController)this.sourceObjects[i].GetComponent(typeof(EnvironmentController));
					if (controller) {
						controller.index = i;
					}
				}

				// An instant add only creates the object. Otherwise activate is set, and with
				// focus a movable object outside the editor camera's rect is panned to while
				// environment editing is active.
				if (!instant) {
					if (focus) {
						this.sourceObjects[i].GetComponent<Animator>().SetBool("activate", true);

						EnvironmentController controller = (EnvironmentController)this.sourceObjects[i].GetComponent(typeof(EnvironmentController));
						if (controller != null && controller.IsMovable()) {
							Vector3 objectPosition = controller.GetPosition();
							Vector2 viewPos = StateControl.editorCamera.WorldToViewportPoint(objectPosition);
							if (StateControl.activeBotControl.environmentActive && !StateControl.editorCamera.rect.Contains(viewPos)) {
								StateControl.cameraController.PanTo(objectPosition, 2.4f, true);
							}
						}
					}
				}

			} else { // remove

				if (!instant) {
					if (this.sourceObjects[i] != null){
						// An animated removal only clears activate, so the instance stays in its
						// slot for reuse.
						this.sourceObjects[i].GetComponent<Animator>().SetBool("activate", false);
					}
				} else {
					Object.Destroy(this.sourceObjects[i]);
				}
			}
		}
		
		// This is stored after the loop, so the diff above was taken against the old mask.
		this.objectActive = field;
	}

	public void SetField (int field, bool instant)
	{
		this.SetField(field, instant, true);
	}

	public void SetObjectPositionAndRotation(int index, Vector3 position, Quaternion rotation)
	{
		// Out-of-range or not yet created slots, and controllers that are not movable, are
		// ignored.
		if (index >= 0 && index < sourceObjects.Length && sourceObjects[index]) {
			EnvironmentController controller = (EnvironmentController)sourceObjects[index].GetComponent(typeof(EnvironmentController));
			if (controller != null && controller.IsMovable()) {
				controller.SetPositionAndRotation(position, rotation);
			}
		}
	}
}
