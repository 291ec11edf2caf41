/*
 * Base touch handler: one virtual callback per gesture, each taking the finger and its catchOrder,
 * and each returning false here. Subclasses such as CameraController and EnvironmentController
 * override only the gestures they respond to.
 */
using UnityEngine;

[System.Serializable]
public class Controller : MonoBehaviour {

    public virtual bool Tap(Finger finger, int catchOrder) {
        return false;
    }

    public virtual bool DoubleTap(Finger finger, int catchOrder) {
        return false;
    }

    public virtual bool LongPress(Finger finger, int catchOrder) {
        return false;
    }

    public virtual bool Touch(Finger finger, int catchOrder) {
        return false;
    }

    public virtual bool Move(Finger finger, int catchOrder) {
        return false;
    }

    public virtual bool Stationary(Finger finger, int catchOrder) {
        return false;
    }

    public virtual bool End(Finger finger, int catchOrder) {
        return false;
    }

    public virtual bool Cancel(Finger finger, int catchOrder) {
        return false;
    }

}
