/*
 * Replaces the object under holder with a prefab loaded from Resources by name, keeping the old
 * object's position and rotation and the prefab's own local scale. SwapTo records the choice and
 * swaps at once when instant; otherwise Update fires the animator's switch trigger when no swap is
 * marked as running, and StartSwap and EndSwap set and clear that mark.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

[Serializable]
public class EnvironmentSwapper : MonoBehaviour  {

    public Transform holder;

    public String[] objectList;

    public GameObject sourceObject;

    String targetObject;

    String swapObject;

    int currentIndex = -1;
    
    Animator animator = null;

	bool swapping = false;
	
	// Use this for initialization
	public virtual void Start (){

        animator = (Animator) GetComponent(typeof(Animator));
		
	}
	
	// Update is called once per frame
	public virtual void Update () {


		if(swapping==false && targetObject != swapObject){
			targetObject = swapObject;
			animator.SetTrigger("switch");
		}


	}

    public virtual void SwapTo(int index, bool instant) {
        if(index >= 0 && index < objectList.Length && index != currentIndex) {
            swapObject = objectList[index];
            currentIndex = index;

            if(instant) {
                targetObject = swapObject;
                Swap();
            }
        }
    }

    public virtual void Swap () {

        if(targetObject != string.Empty){
			GameObject oldObject = sourceObject;
			sourceObject = Instantiate(Resources.Load(targetObject,typeof(GameObject))) as GameObject;
			sourceObject.transform.position = oldObject.transform.position;
			sourceObject.transform.rotation = oldObject.transform.rotation;
			// Scale is read before reparenting and written back afterwards, so the new parent does
			// not change the prefab's local scale.
			Vector3 scale = sourceObject.transform.localScale;
			sourceObject.transform.parent = holder.transform;
			sourceObject.transform.localScale = scale;
			Destroy(oldObject);
		}

	}

	public virtual void StartSwap(){
		swapping = true;
	}

	public virtual void EndSwap(){
		swapping = false;
	}

}
