/*
 * Starts help from this object's GUITexture on the selector screen when no help is active, playing
 * a tap sound before calling InitHelp.
 */
using UnityEngine;

[System.Serializable]
public class HelpButtonControl : MonoBehaviour
{
    public HelpController helpControl;

    public virtual void Update()
    {
        if (!HelpController.helpActive)
        {
            if (StateControl.mode == Modes.SELECTOR)
            {
                if (Input.touchCount > 0)
                {
                    Touch touch = Input.GetTouch(0);
                    if (touch.phase == TouchPhase.Began && gameObject.GetComponent<GUITexture>().HitTest(touch.position))
                    {
                        StateControl.guiAudio.Play("wheel_tap");
                        helpControl.InitHelp();
                    }
                }
                // Unlike the touch branch, which fires only when a touch begins, this fires on any
                // frame the left mouse button is held over the texture.
                if (Input.GetMouseButton(0) && gameObject.GetComponent<GUITexture>().HitTest(Input.mousePosition))
                {
                    StateControl.guiAudio.Play("wheel_tap");
                    helpControl.InitHelp();
                }
            }
        }
    }
}
