/*
 * Plays a help clip as a flipbook. PlayVideo loads every Texture2D under Resources folder
 * "Video/<n>" and shows the first. Update then steps one frame each time the elapsed time exceeds
 * timeBetweenFrames, wrapping at the end. StopVideo shows that clip's "0" resource, drops the
 * frames and unloads unused assets.
 */
using System;
using UnityEngine;

[Serializable]
public class HelpVideoControl : MonoBehaviour
{
    public bool isPlaying;
    object[] helpVideo;
    float timeBetweenFrames;
    int frameCount;
    int frame;
    float counter;
    GUITexture _guiTexture;

    public void Awake ()
    {
        _guiTexture = GetComponent<GUITexture>();
    }

    public void Start ()
    {
        // Frames change roughly once per second.
        timeBetweenFrames = 1;
    }

    public void Update ()
    {
        if (isPlaying)
        {
            counter += Time.deltaTime;

            if (counter > timeBetweenFrames)
            {
                frame += 1;
                // The counter is reset to zero rather than reduced, so any overshoot past the
                // interval is discarded.
                counter = 0;

                if (frame >= frameCount)  
                    frame = 0;

                _guiTexture.texture = (Texture) helpVideo[frame];
            }
        }
    }

    public void StopVideo (int VideoNumber)
    {
        _guiTexture.texture = (Texture) Resources.Load("Video/" + VideoNumber + "/0");
        isPlaying = false;
        helpVideo = null;
        Resources.UnloadUnusedAssets();
    }
    public void PlayVideo (int VideoNumber)
    {      
        helpVideo = Resources.LoadAll("Video/" + VideoNumber, typeof(Texture2D));   
        frame = 0;
        counter = 0;
        _guiTexture.texture = (Texture) helpVideo[frame];
        frameCount = helpVideo.Length;
        isPlaying = true;
    }
}
