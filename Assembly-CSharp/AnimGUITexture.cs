/*
 * Steps a GUITexture through an array of frames by easing a frame index with LinearInterpol over
 * length seconds whenever play changes, running forward to the end when set and back to frame 0
 * when cleared.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

[Serializable]
public class AnimGUITexture : MonoBehaviour {

    public float length = 1;

    public Texture [] textures;

    public bool play = false;

    LinearInterpol frameCurve;

    bool lastPlay;

    // Use this for initialization
    public virtual void Start () {

        frameCurve = new LinearInterpol(play?(float) textures.Length-1:0);
    }
	
	// Update is called once per frame
	public virtual void Update () {

	    if(lastPlay != play)
        {
            frameCurve.Set(play ? (float) textures.Length : 0, length);
            lastPlay = play;
        }

        // Flooring the eased value picks the frame; the bounds check skips the value
        // textures.Length reached at the end of forward play.
        int currentFrame = (int)Mathf.Floor(frameCurve.V(Time.time));

        if(GetComponent<GUITexture>() && currentFrame < textures.Length && textures[currentFrame] != null && GetComponent<GUITexture>().texture != textures[currentFrame]) GetComponent<GUITexture>().texture = textures[currentFrame];
	
	}
}
