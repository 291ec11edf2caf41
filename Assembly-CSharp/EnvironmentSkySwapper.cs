/*
 * Cross-fades a Skybox between named six-sided texture sets loaded from Resources. SwapTo records
 * a request, and Update takes it up when no swap is running, either swapping at once or firing the
 * animator's switch trigger. StartOfSkyTransition loads the new faces, gives the transition
 * material the old faces as its first set and the new ones as its second, and shows that material
 * while blend is copied into its _Blend each frame. EndOfSkyTransition puts back the source
 * material, which by then already holds the new faces, and clears the swapping flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

[Serializable]
public class EnvironmentSkySwapper : MonoBehaviour
{
    public Camera camera;

    /// <summary>
    /// Blend weight copied into the transition material's _Blend by Update while that material is
    /// shown.
    /// </summary>
    public float blend;

    public String [] skyboxes;

    /// <summary>
    /// Starts at -1 so the first SwapTo with any valid index is accepted.
    /// </summary>
    int currentIndex = -1;

    public Material transitionSkybox;

    public Skybox targetSkybox;

    public Material sourceSkyboxMat;

    String targetSkyboxName;

    String requestedSkyboxName;

    Animator animator = null;

	bool instant = false;

	bool swapping = false;
	
	// Use this for initialization
	public virtual void  Start ()
	{

        animator = GetComponent<Animator>();

	}

    public virtual void  Update ()
    {

        if(targetSkybox.material==transitionSkybox)
            targetSkybox.material.SetFloat ("_Blend", blend);


		// swapping holds back a new request until EndOfSkyTransition clears it; a request made
		// during a swap is taken up on a later frame.
		if(swapping==false && targetSkyboxName != requestedSkyboxName){
			targetSkyboxName = requestedSkyboxName;
			// instant is the flag from the latest SwapTo call.
			if(instant) SwapSky(); else animator.SetTrigger("switch");
		}


    }

   public virtual void  SwapTo ( int index ,   bool instant  )
    {
        if(index >= 0 && index < skyboxes.Length && currentIndex!=index){
            requestedSkyboxName = skyboxes[index];
            currentIndex = index;
            this.instant = instant;
        }
    }

    public virtual void  SwapSky ()
    {

        StartOfSkyTransition();


        // Sets the blend and then restores the source material in the same call, so an instant
        // swap never shows the transition material in a frame.
        targetSkybox.material.SetFloat ("_Blend", blend);
        
        EndOfSkyTransition();
    }
    
   public virtual void  StartOfSkyTransition ()
    {

        // A single Side texture, if it exists, serves all four horizontal faces; otherwise each
        // face is loaded by its own suffix, such as the name plus Left.
        Texture2D sideUse = Resources.Load(targetSkyboxName + "Side") as Texture2D;

        Texture2D leftUse;
        Texture2D rightUse;
        Texture2D frontUse;
        Texture2D backUse;

        if(sideUse != null)
        {
            leftUse = sideUse;
            rightUse = sideUse;
            frontUse = sideUse;
            backUse = sideUse;
        }
        else
        {
            leftUse = Resources.Load(targetSkyboxName + "Left") as Texture2D;
            rightUse = Resources.Load(targetSkyboxName + "Right") as Texture2D;
            frontUse = Resources.Load(targetSkyboxName + "Front") as Texture2D;
            backUse = Resources.Load(targetSkyboxName + "Back") as Texture2D;
        }

        Texture2D upUse = Resources.Load(targetSkyboxName + "Up") as Texture2D;
        Texture2D downUse = Resources.Load(targetSkyboxName + "Down") as Texture2D;

        // Each face pairs the current source texture with the new one, and the current one is read
        // before the source material is overwritten below.
        transitionSkybox.SetTexture ("_FrontTex", sourceSkyboxMat.GetTexture("_FrontTex"));
        transitionSkybox.SetTexture ("_FrontTex2", frontUse);
        
        transitionSkybox.SetTexture ("_RightTex", sourceSkyboxMat.GetTexture("_RightTex"));
        transitionSkybox.SetTexture ("_RightTex2", rightUse);
        
        transitionSkybox.SetTexture ("_LeftTex", sourceSkyboxMat.GetTexture("_LeftTex"));
        transitionSkybox.SetTexture ("_LeftTex2", leftUse);
        
        transitionSkybox.SetTexture ("_BackTex", sourceSkyboxMat.GetTexture("_BackTex"));
        transitionSkybox.SetTexture ("_BackTex2", backUse);

        transitionSkybox.SetTexture ("_UpTex", sourceSkyboxMat.GetTexture("_UpTex"));
        transitionSkybox.SetTexture ("_UpTex2", upUse);
        
        transitionSkybox.SetTexture ("_DownTex", sourceSkyboxMat.GetTexture("_DownTex"));
        transitionSkybox.SetTexture ("_DownTex2", downUse);
        
        // The transition starts fully on the old sky.
        transitionSkybox.SetFloat ("_Blend", 0);

        targetSkybox.material = transitionSkybox;
        
        sourceSkyboxMat.SetTexture ("_FrontTex", frontUse);
        sourceSkyboxMat.SetTexture ("_RightTex", rightUse);
        sourceSkyboxMat.SetTexture ("_LeftTex", leftUse);
        sourceSkyboxMat.SetTexture ("_BackTex", backUse);
        sourceSkyboxMat.SetTexture ("_UpTex", upUse);
        sourceSkyboxMat.SetTexture ("_DownTex", downUse);

		swapping = true;
    }
    
    public virtual void  EndOfSkyTransition ()
    {
        targetSkybox.material = sourceSkyboxMat;

		swapping = false;
        
    }
}
