/*
 * Shows a help panel of swipeable looping clips with page dots, plus about and support buttons.
 * InitHelp calls Init to size everything, instantiates one video player and one dot per clip laid
 * side by side, plays clip 0 and turns on the overlay. Update sends the first touch, or on the
 * listed editor and desktop-store platforms the left mouse button, to touchStart, moveVideo and
 * touchEnd. touchEnd picks the clip nearest the panel centre, and the AutoMoveVideos coroutine
 * slides every clip to snap it in and plays only that one. The static helpActive guards against
 * double setup or teardown, and autoMove blocks input during a slide.
 */
using System;
using System.Collections;
using UnityEngine;
using Array = UnityScript.Lang.Array;

[Serializable]
public class HelpController : MonoBehaviour
{
    public GUITexture helpWindow;
    public Camera helpCamera;
    public GameObject videoPlayer;
    public GameObject helpDot;
    public Texture2D helpDotOff;
    public Texture2D helpDotOn;
    public GUITexture aboutButton;
    public GUIText aboutButtonText;
    public GUITexture supportButton;
    public GUIText supportButtonText;
    public int numberOfVideos;
    public AboutPane aboutGUI;
    bool aboutGUIWasOpen;
    float bgAlpha;
    float dotSpacing;
    float dotSize;
    Vector2 helpWindowSize;

    float videoYPos;

    [NonSerialized]
public static bool helpActive;
    Array helpVideo = new Array();
    Array helpDots = new Array();

    HelpVideoControl videoControl;
    float playerDisplayRatio;
    float videoDisplayRatio;
    float panelPixelWidth;
    float xLowerBounds;
    float xUpperBounds;
    float yLowerBounds;
    float yUpperBounds;
    float closePadding;
    bool moving;
    int activeVideo;
    bool mouseButtonDown;
    Vector2 oldMousePos;
    float mouseDeltaX;
    float minVideoPos;
    float maxVideoPos;
    bool autoMove;
    float lastXPosition;
    float scaleFactor = 1;

    public void Init ()
    {
        // Clips are 4:3. widthRatio shrinks the panel on wider screens, e.g. a 16:9 screen gives
        // (4/3)/(16/9) = 0.75.
        videoDisplayRatio = 1.3333334f;
        playerDisplayRatio = Util.screen.width / Util.screen.height;
        float widthRatio = videoDisplayRatio/playerDisplayRatio;
        float pixelsPerMm = Screen.dpi <= 0 ? 72f / 25.4f : Screen.dpi / 25.4f; //get the dpi for mm scaling
        // maxHeight is 60 mm as a fraction of screen height. For example, at 326 dpi (12.83 px/mm)
        // that is about 770 px. On a 640 px tall screen this is 1.2, so it is capped at 0.85 and
        // scaleFactor = 0.85/0.65 ≈ 1.31. On a 1536 px screen it is 0.50, so scaleFactor stays 1.
        float maxHeight = 60f * pixelsPerMm / Util.screen.height;
        maxHeight = Mathf.Min(maxHeight, 0.85f); //maximum resizing vertically
        float heightVal = 0.65f; //size as proportion of the screen
        scaleFactor = Mathf.Max(1, maxHeight / heightVal); //resize scale factor
        heightVal *= scaleFactor;
        float widthVal = 0.45f * widthRatio * scaleFactor;
        float windowPad = 28;
        videoYPos = -0.05f * scaleFactor;

        helpWindowSize.x = widthVal * Screen.width + windowPad * 2;
        helpWindowSize.y = heightVal * Screen.height + windowPad * 2;
        helpWindow.GetComponent<GUITexture>().pixelInset = new Rect((Screen.width - helpWindowSize.x)* 0.5f, (Screen.height - helpWindowSize.y)*0.5f, helpWindowSize.x, helpWindowSize.y);
        // The help camera viewport is a full-height strip of width widthVal centred horizontally.
        // With widthRatio 0.75 and scale 1 it is 0.3375 of the screen.
        helpCamera.rect = new Rect(0.5f - widthVal/2, 0, widthVal, 1);
        panelPixelWidth = widthVal*Util.screen.width;      
        xLowerBounds = Util.screen.width/2 - panelPixelWidth/2;
        xUpperBounds = Util.screen.width/2 + panelPixelWidth/2;
        yLowerBounds = Util.screen.height/2 - panelPixelWidth/2;
        yUpperBounds = Util.screen.height/2 + panelPixelWidth/2;
        closePadding = 0.05f;      
        playerDisplayRatio = Util.screen.width / Util.screen.height;       
        float minVisualOverlap = 0.05f;
        // moveVideo uses these as drag limits: the first clip's left edge may move right only
        // while below 5% of screen width, and the last clip's right edge may move left only while
        // past the panel width minus that 5%.
        minVideoPos = minVisualOverlap*Util.screen.width;
        maxVideoPos = widthVal * Util.screen.width - minVideoPos;
        dotSize = 0.0085f;
        dotSpacing = 0.05f;
        helpVideo.length = numberOfVideos;
        helpDots.length = numberOfVideos;

        // Both buttons share one size, scaled like the panel. They sit a pad plus 4% of screen
        // height above the window's bottom edge, 13% of the window width left or right of centre.
        float aboutButtonWidth = widthValue * scaleFactor *widthRatio * Util.screen.width;
        float aboutButtonHeight = heightValue * scaleFactor *Util.screen.height;
        float aboutButtonY = helpWindow.GetComponent<GUITexture>().pixelInset.y + windowPad + Screen.height * heightMenuOffsetValue;
        aboutButton.pixelInset = new Rect(Util.screen.width * 0.5f - helpWindowSize.x * 0.13f - aboutButtonWidth * 0.5f, aboutButtonY, aboutButtonWidth, aboutButtonHeight);
        float aboutButtonZ;
        // One z unit above the window's depth so the GUI layer draws the button over the window.
        // The labels below use the same offset.
        aboutButtonZ = helpWindow.transform.localPosition.z + 1;
        var aboutButtonZT = aboutButton.transform.localPosition;
        aboutButtonZT.z = aboutButtonZ;
        aboutButton.transform.localPosition = aboutButtonZT;      
        // Placing the label's pixel offset at the button centre centres the text on it; the font
        // size is 2.5% of screen height times scaleFactor.
        aboutButtonText.pixelOffset = aboutButton.pixelInset.center;
        aboutButtonText.fontSize = (int)(0.025f * scaleFactor * Util.screen.height);
        var aboutButtonTextZT = aboutButtonText.transform.localPosition;
        var aboutButtonTextZ = helpWindow.transform.localPosition.z + 1;
        aboutButtonTextZT.z = aboutButtonTextZ;
        aboutButtonText.transform.localPosition = aboutButtonTextZT;
        float supportButtonWidth = widthValue * scaleFactor *widthRatio * Util.screen.width;
        float supportButtonHeight = heightValue * scaleFactor *Util.screen.height;
        float supportButtonY = helpWindow.GetComponent<GUITexture>().pixelInset.y + windowPad + Screen.height * heightMenuOffsetValue;
        supportButton.pixelInset = new Rect(Util.screen.width * 0.5f + helpWindowSize.x * 0.13f - supportButtonWidth * 0.5f, supportButtonY, supportButtonWidth, supportButtonHeight);
        float supportButtonZ;
        supportButtonZ = helpWindow.transform.localPosition.z + 1;
        var supportButtonZT = supportButton.transform.localPosition;
        supportButtonZT.z = supportButtonZ;
        supportButton.transform.localPosition = supportButtonZT;      
        supportButtonText.pixelOffset = supportButton.pixelInset.center;
        supportButtonText.fontSize = (int)(0.025f * scaleFactor * Util.screen.height);
        var supportButtonTextZT = supportButtonText.transform.localPosition;
        var supportButtonTextZ = helpWindow.transform.localPosition.z + 1;
        supportButtonTextZT.z = supportButtonTextZ;
        supportButtonText.transform.localPosition = supportButtonTextZT;
    }

    const float widthValue = 0.1089f;
    const float heightValue = 0.045f;
    const float heightMenuOffsetValue = 0.04f;

    public void InitHelp ()
    {
        if(helpActive)return;
        Init ();
        Mixpanel.LogHomeScreenClick("help");
        activeVideo = 0;
        helpWindow.GetComponent<GUITexture>().enabled = true;
        aboutButton.enabled = true;
        aboutButtonText.enabled = true;
        supportButton.enabled = true;
        supportButtonText.enabled = true;
        for(int i = 0; i < numberOfVideos; i++)
        {
            helpVideo[i] = Instantiate(videoPlayer,transform.position,transform.rotation);   
            helpDots[i] = Instantiate(helpDot,transform.position,transform.rotation);   
            videoControl = (HelpVideoControl) (helpVideo[i] as GameObject).GetComponent(typeof(HelpVideoControl));  
            (helpVideo[i] as GameObject).GetComponent<GUITexture>().pixelInset = new Rect(i * panelPixelWidth, (Util.screen.height - panelPixelWidth / videoDisplayRatio) * 0.5f - Util.screen.height * videoYPos, panelPixelWidth, panelPixelWidth/videoDisplayRatio);

            //compute the dots
            float totalLength = (numberOfVideos-1) * dotSpacing * panelPixelWidth;
            // The dot row is centred under the panel. The prefab's own inset width is read before
            // being overwritten. For example, 4 clips in a 600 px panel give a row 90 px long,
            // with dots 30 px apart starting at 255 minus half the dot width.
            float minPixelX = panelPixelWidth/2 - totalLength/2 - (helpDots[i] as GameObject).GetComponent<GUITexture>().pixelInset.width/2;
            // Dots sit 4%·scaleFactor of screen height below the clip's bottom edge.
            float dotYPos = (helpVideo[i] as GameObject).GetComponent<GUITexture>().pixelInset.y - Util.screen.height*heightMenuOffsetValue*scaleFactor;

            (helpDots[i] as GameObject).GetComponent<GUITexture>().pixelInset = new Rect(minPixelX + i*dotSpacing*panelPixelWidth, dotYPos, dotSize*Util.screen.width, dotSize*Util.screen.width);

            (helpVideo[i] as GameObject).GetComponent<GUITexture>().enabled = true;
            if(i == activeVideo){               
                videoControl.PlayVideo(i); 
                (helpDots[i] as GameObject).GetComponent<GUITexture>().texture = helpDotOn; 
            }
            else{
                videoControl.StopVideo(i);
                (helpDots[i] as GameObject).GetComponent<GUITexture>().texture = helpDotOff; 
            }
            (helpDots[i] as GameObject).GetComponent<GUITexture>().enabled = true;
        }
        helpActive = true;
        // Set only after the window and all clips exist; DeleteHelp undoes it with HideOverlay.
        StateControl.SetOverlay(1,transform.position.z - 1, gameObject.layer);
    }
    public void DeleteHelp ()
    {
        // The loop below indexes the arrays filled by InitHelp, so it runs only while help is
        // open.
        if(!helpActive)return;

        for(int i = 0; i < numberOfVideos; i ++)
        {
            Destroy(helpVideo[i] as UnityEngine.Object);  
            Destroy(helpDots[i] as UnityEngine.Object);
        }
        helpVideo.length = 0;
        videoControl = null;
        helpWindow.GetComponent<GUITexture>().enabled = false;
        aboutButton.enabled = false;
        aboutButtonText.enabled = false;
        supportButton.enabled = false;
        supportButtonText.enabled = false;
        moving = false;
        autoMove = false;
        helpActive = false;
        // Releases the frame textures the destroyed players had loaded.
        Resources.UnloadUnusedAssets();
        StateControl.HideOverlay();
        Debug.Log("Ending all!");
        TouchControl.instance.EndAll();
    }

    public void Update ()
    {
        if(helpActive)
        {
            if(Input.touchCount > 0 && autoMove == false){
                Touch touch = Input.GetTouch(0);
                if(touch.phase == TouchPhase.Began){
                    // A new touch may hit a button, close help, or start a drag that sets moving.
                    touchStart(touch.position);
                }
                else if(touch.phase == TouchPhase.Moved && moving) {
                    // lastXPosition is saved after every branch, so this is the x change since the
                    // previous frame.
                    moveVideo(touch.position.x - lastXPosition);
                }
                else if(touch.phase == TouchPhase.Ended){
                    touchEnd();
                }
                lastXPosition = touch.position.x; 
            }else if(Input.touchCount == 0 && (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WSAPlayerX86 || Application.platform == RuntimePlatform.WSAPlayerX64)) {
                if(!autoMove){
                    if(Input.GetMouseButtonDown(0)){
                        touchStart(Input.mousePosition);
                        oldMousePos.x = Input.mousePosition.x;
                    }
                    else if(Input.GetMouseButton(0) && moving){
                        mouseDeltaX = Input.mousePosition.x - oldMousePos.x;
                        moveVideo(mouseDeltaX);
                        oldMousePos.x = Input.mousePosition.x;
                    }
                    else if(Input.GetMouseButtonUp(0) && moving){
                        touchEnd();
                    }
                }
            }          
        }
        // Sampled after input handling, so a press in the frame the about pane closes is still
        // ignored, because the touch handlers check last frame's value.
        aboutGUIWasOpen = aboutGUI.open;
    }
    public void touchStart (Vector2 pos)
    {
        // Buttons are tested before the window, so they win even where they overlap it; any press
        // outside all three closes help.
        if(aboutGUIWasOpen)return;
        if(aboutButton.HitTest(pos))
        {
            aboutGUI.open = true;
            Mixpanel.LogAHelpPageInteraction ("about");
        }
        else if(supportButton.HitTest(pos))
        {
            Application.OpenURL("http://support.example");
            Mixpanel.LogAHelpPageInteraction ("support");
        }
        else if(!helpWindow.HitTest(pos))
        {
            DeleteHelp ();
            Debug.Log("DeleteHelp");
        }
        else
            moving = true;    
    }
    public void moveVideo (float deltaPos)
    {
        if(aboutGUIWasOpen)return;
        if(deltaPos > 0)
        {
            // The check happens before the move, so a single large delta can carry the clips past
            // the limit.
            if((helpVideo[0] as GameObject).GetComponent<GUITexture>().pixelInset.x < minVideoPos)
            {
                for(int i = 0; i < (numberOfVideos); i ++)
                {       
                    Rect inset = (helpVideo[i] as GameObject).GetComponent<GUITexture>().pixelInset;
                    inset.x += deltaPos;
                    (helpVideo[i] as GameObject).GetComponent<GUITexture>().pixelInset = inset;
                }
            }
        }
        else
        {
            if((helpVideo[numberOfVideos-1] as GameObject).GetComponent<GUITexture>().pixelInset.x + panelPixelWidth > maxVideoPos)
            {
                for(int i = 0; i < (numberOfVideos); i ++)
                {
                    Rect inset = (helpVideo[i] as GameObject).GetComponent<GUITexture>().pixelInset;
                    inset.x += deltaPos;
                    (helpVideo[i] as GameObject).GetComponent<GUITexture>().pixelInset = inset;
                }
            }
        }
    }
    public void touchEnd ()
    {
        if(aboutGUIWasOpen)return;
        moving = false;
        float pos = 0;
        float posError = 0;
        float minError = 10000;
        int minPos = 0;
        for(int i = 0; i < (numberOfVideos); i ++)
        {
            pos = (helpVideo[i] as GameObject).GetComponent<GUITexture>().pixelInset.x + panelPixelWidth/2;
            // The error is the distance from the clip centre to the panel centre. Ties keep the
            // lower index because of the strict <. For example, with a 600 px panel, clip 0 at x =
            // -250 (error 250) beats clip 1 at x = 350 (error 350).
            posError = Mathf.Abs(pos - panelPixelWidth/2);
            if(posError < minError)
            {
                minPos = i;
                minError = posError;
            }
        }
        activeVideo = minPos;
        StartCoroutine(AutoMoveVideos());
    }
    public IEnumerator AutoMoveVideos ()
    {
        autoMove = true;
        Array startPos = new Array();
        Array endPos = new Array();
        for (var i = 0; i < numberOfVideos; i ++)
        {
            startPos[i] = (helpVideo[i] as GameObject).GetComponent<GUITexture>().pixelInset.x;
            // endPos puts the active clip at 0 and the others whole panel widths to either side.
            endPos[i] = (i - activeVideo) * panelPixelWidth;
        }
        float t = 0;
        int videoMoveRate = 1;
        // distance is measured on clip 0 only; every clip moves by the same offset, so it stands
        // for all.
        int distance = Mathf.Abs(Convert.ToInt32(startPos[0]) - Convert.ToInt32(endPos[0]));
        while(t < 1)
        {
            // t grows by panelPixelWidth/distance per second, so the slide moves about one panel
            // width per second. A clip 300 px off in a 600 px panel snaps in 0.5 s.
            t += Time.deltaTime * videoMoveRate * panelPixelWidth/distance;
            for(int i = 0; i < numberOfVideos; i ++)
            {
                Rect inset = (helpVideo[i] as GameObject).GetComponent<GUITexture>().pixelInset;
                // Mathf.Lerp clamps t to 1, so the frame where t passes 1 lands exactly on endPos.
                inset.x = Mathf.Lerp((float) startPos[i], (float) endPos[i], t);
                (helpVideo[i] as GameObject).GetComponent<GUITexture>().pixelInset = inset;
            }
            yield return null;
        }
        for(var i = 0; i < (numberOfVideos); i ++)
        {
            videoControl = (HelpVideoControl) (helpVideo[i] as GameObject).GetComponent(typeof(HelpVideoControl));  
            if(i == activeVideo){               
                // The active clip is started only if not already playing, so swiping back to the
                // same clip doesn't restart it. All others are stopped and their dots set off.
                if(!videoControl.isPlaying){
                    videoControl.PlayVideo(i); 
                }
                (helpDots[i] as GameObject).GetComponent<GUITexture>().texture = helpDotOn; 
            }
            else{
                videoControl.StopVideo(i);
                (helpDots[i] as GameObject).GetComponent<GUITexture>().texture = helpDotOff; 
            }
        }
        autoMove = false;
    }


}
