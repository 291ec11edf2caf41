/*
 * Keeps the sky, foreground, background and ambient environment in step with the active
 * BotControl, and opens or closes the environment view through its own Animator. When
 * StateControl.activeBotControl changes, Update replays that bot's saved sky, foreground,
 * background and object placements at once, and opens the view if the bot had it active.
 * SwitchEnvironments sends names containing skies or foregrounds to their swappers and any other
 * name to ApplyTransition. Each change is written back to the active bot so it comes back on the
 * next switch.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

[Serializable]
public class EnvironmentTransition : MonoBehaviour
{
    public Camera gridCamera;

    public Animator foregroundAnim;

    public Animator skyAnim;
    public Animator ambientAnim;

    /// <summary>
    /// -1 means no foreground has been chosen yet, so the first SwitchEnvironments with any index
    /// goes through; activeSky below works the same way.
    /// </summary>
    public int activeForeground = -1;

    public int activeSky = -1;

    public int activeBackground;

    public EnvironmentMultiSwapper backgroundSwapper;

    public EnvironmentSwapper foregroundSwapper;

    public EnvironmentSkySwapper skyboxSwapper;

    public AmbientTransition ambientTransition;

    bool open = false;

    BotControl activeBotControl = null;

    public virtual void Update()
    {

        if (StateControl.activeBotControl != activeBotControl) {

            activeBotControl = StateControl.activeBotControl;

            if (activeBotControl)
            {
                SwitchEnvironments("skies", activeBotControl.activeSky, true);
                
                SwitchEnvironments("foregrounds", activeBotControl.activeForeground, true);

                SetBackground(activeBotControl.activeBackground, true, false);

                // Positions and rotations are paired by index, so the rotations array must be at
                // least as long as the positions array.
                for (int i = 0; i < activeBotControl.activeBackgroundPositions.Length; i++)
                    backgroundSwapper.SetObjectPositionAndRotation(i, activeBotControl.activeBackgroundPositions[i], activeBotControl.activeBackgroundRotations[i]);

                // Only opens the view; a bot without the environment active does not close a view
                // that is already open.
                if (!open && activeBotControl.environmentActive)
                    SwitchEnvironments("Open", 0, false);
            }
        }
    }

    public virtual bool activateBackground(int index, bool instant)
    {
        // The swapper returns the resulting active background, which can differ from index; true
        // means the bot's stored background changed.
        activeBackground = backgroundSwapper.ActivateIndex(index, instant);

        if (StateControl.activeBotControl.activeBackground != activeBackground)
        {
            StateControl.activeBotControl.activeBackground = activeBackground;
            // The sound plays only for an animated change.
            if(!instant) StateControl.guiAudio.Play("transition_bg");
            return true;
        }
        return false;
    }

    public virtual bool activateBackground(int index)
    {
        return activateBackground(index, false);
    }

    public virtual bool deactivateBackground(int index, bool instant)
    {
        activeBackground = backgroundSwapper.DeactivateIndex(index, instant);

        if (StateControl.activeBotControl.activeBackground != activeBackground)
        {
            StateControl.activeBotControl.activeBackground = activeBackground;

            return true;
        }
        return false;
    }

    public virtual bool deactivateBackground(int index){
		return deactivateBackground(index, false);
	}

    public virtual void SetBackground(int field, bool instant, bool focus)
    {
        // Unlike activateBackground, this always overwrites the bot's value and plays no sound;
        // StateControl.activeBotControl must not be null.
        backgroundSwapper.SetField(field, instant, focus);
        activeBackground = field;
        StateControl.activeBotControl.activeBackground = field;
    }

    public virtual void SwitchEnvironments(String name, int index, bool instant)
    {
		
		// Contains matches substrings, so any name holding skies counts as a sky switch; asking
		// for the current index again falls through to ApplyTransition, which ignores names other
		// than Open and Close.
		if (name.Contains("skies") && activeSky != index) {

            skyboxSwapper.SwapTo(index, instant);
            ambientTransition.SwapTo(index, instant);

            // The ambient animation and sound run only for an animated change while the view is
            // open.
            if (!instant && open)
            {
                
                ambientAnim.SetTrigger("switch");
                StateControl.guiAudio.Play("transition_sky");
            }

            activeSky = index;
            
            if(StateControl.activeBotControl)
            StateControl.activeBotControl.activeSky = activeSky;
		}
		else if (name.Contains("foregrounds") && activeForeground != index) {
            
            foregroundSwapper.SwapTo(index, instant);

            if (!instant && open)
            {

                StateControl.guiAudio.Play("transition_props");
            }

            activeForeground = index;

            if (StateControl.activeBotControl)
                StateControl.activeBotControl.activeForeground = activeForeground;
        }
		else {

            ApplyTransition(name, index);
        }
    }

    public virtual void SwitchEnvironments(String name, int index)
    {
        SwitchEnvironments(name, index, false);
    }

    public virtual void EndAnimations()
    {

        Animator a = GetComponent<Animator>();

        AnimatorStateInfo state = a.GetCurrentAnimatorStateInfo(0);

        // Jumps the current layer-0 state to normalized time 1, its last frame.
        a.Play(state.fullPathHash, 0, 1.0f);

    }




	
	public virtual void OnDisable(){
		
		// With this component off, the grid camera clears to a solid colour; when it is on, the
		// camera clears only depth, so what earlier cameras drew stays.
		if(gridCamera)
			gridCamera.clearFlags = CameraClearFlags.SolidColor;
		
	}
	
	public virtual void OnEnable(){
		
		if(gridCamera)
			gridCamera.clearFlags = CameraClearFlags.Depth;
		
	}

    public virtual void ApplyTransition(String name, int index)
    {
			
		Animator Anim = GetComponent<Animator>();

        // Open and Close act only when they change the open flag, so repeated calls are ignored.
        if (name == "Open" && !open) {

            Mixpanel.LogEnvironmentActive();

            Anim.SetBool("enterEnv", true);
            Anim.SetBool("enterSelector", false);

            open = true;
            StateControl.activeBotControl.environmentActive = true;
            // Opening applies the current sky's ambient again, with animation.
            ambientTransition.SwapTo(activeSky, false);
            
            StateControl.guiAudio.Play("environment_transition");
        }
	    else if ((name == "Close") && open){

            Mixpanel.LogEnvironmentReset();

            Anim.SetBool("enterEnv", false);
            
			open = false;
            // The bot's flag is cleared only in editor mode, so in other modes the bot reopens the
            // view the next time it becomes active.
            if (StateControl.mode == Modes.EDITOR)
                StateControl.activeBotControl.environmentActive = false;
            ambientTransition.SwapToBox();

            StateControl.guiAudio.Play("environment_transition");
        }
	}

    public virtual bool IsOpen()
    {
        return open;
    }

}
