/*
 * Drives one undo or redo button. The undo flag picks which action the button performs, and Update
 * shows the alternate texture while that action is unavailable. Tap performs the action; in
 * construction mode, the redo button skips the current step instead.
 */
using UnityEngine;


[System.Serializable]
public class UndoGUI : ButtonPane
{
    public bool undo;

    public bool canUndoD; // debug

    public UndoGUI()
        : base()
    {
    }

    public override void Update()
    {
        base.Update();

        if (StateControl.activeBotControl)
        {
            if (undo)
            {
                bool canUndo = StateControl.CanUndo(true);

                //debug
                canUndoD = canUndo;

                // The altTextureOn check means the texture changes only when availability changes.
                if (!altTextureOn && !canUndo)
                    SetAltTexture();
                else if (altTextureOn)
                    if (canUndo)
                        ResetTexture();
            }
            else
            {
                bool canRedo = StateControl.CanRedo(true);

				if (!altTextureOn && !canRedo)
                    SetAltTexture();
				else if (altTextureOn)
                    if (canRedo)
                        ResetTexture();
            }

        }
    }

    public override bool Touch(Finger finger, int catchOrder)
    {
        bool retValue = false;

        if (StateControl.mode == Modes.EDITOR || StateControl.mode == Modes.CONSTRUCTION)
        {
            // If neither action is available, the touch is only hit-tested and never passed to the
            // base pane.
            if (StateControl.CanUndo() || StateControl.CanRedo())
                retValue = base.Touch(finger, catchOrder);
            else
                retValue = GetComponent<GUITexture>().HitTest(finger.position);
        }

        return retValue;
    }

    public override bool Tap(Finger finger, int catchOrder)
    {
        // Only the finger that the base pane recorded on touch can trigger the action.
        if (finger == this.finger)
        {
            bool playedSound = false;

            // Undo
            if (undo && StateControl.CanUndo())
            {
                StateControl.Undo();
                playedSound = true;
            }

            // Redo
            // Skip
            if (!undo && StateControl.CanRedo())
            {
                if (StateControl.mode == Modes.EDITOR)
                    StateControl.Redo();
                else if (StateControl.mode == Modes.CONSTRUCTION)
                    StateControl.activeBotControl.SkipCurrentStep();

                playedSound = true;
            }

            // The sound and the base tap handling run only when an action happened; otherwise the
            // tap is still reported as handled.
            if (playedSound)
            {
                StateControl.guiAudio.Play("wheel_tick");
                return base.Tap(finger, catchOrder);
            }
        }

        return true;
    }
}
