/*
 * Shows a sliding about panel whose localized text is drawn with immediate-mode GUI inside the
 * screen rect of a hidden TextBox element, with a scrollable body and a privacy checkbox that
 * turns analytics logging on or off and saves the choice through an optional SettingsPane. Start
 * must run before OnGUI can draw anything: it builds the text, registers the pane for touches
 * after GUIController, and finds the TextBox, PrivacyTextBox and PrivacyCheckbox elements among
 * the inherited element keys. Touch starts a drag or toggles the checkbox, Move scrolls and builds
 * up a fling velocity, and Update decays that velocity once the dragging finger lifts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

[Serializable]
public class AboutPane : SlidePane
{
    public GUIStyle textStyle;

    /// <summary>
    /// Per-frame multiplier applied to the fling velocity in Update; 0.5 halves the speed every
    /// frame, and values closer to 1 glide longer.
    /// </summary>
    public float inertia = 0.5f;

    public String textString = string.Empty;
    public String privacyText = string.Empty;

    public bool privacyChecked;

    public Texture checkedImage;
    public Texture uncheckedImage;

    public SettingsPane settings;

    Vector2 scrollPosition;

    GUITexture textBox;
    GUITexture privacyTextBox;
    GUITexture privacyCheckbox;
    SlidePane privacyCheckSlide;

    Finger fingerOne = null;

    float velocity;

    public virtual void LocalizeTrademark()
    {

        String aboutText = LORRARIALocalizationManager.Instance.GetTranslationForKey("ABOUT_TEXT");
        privacyText = LORRARIALocalizationManager.Instance.GetTranslationForKey("ABOUT_DATA_COLLECTION_BUTTON");
        // The body is the trademark notice, a blank line, then the about text, so keys T and A
        // give "T\n\nA".
        this.textString = string.Format("{0}\n\n{1}", LORRARIALocalizationManager.Instance.GetTranslationForKey("ABOUT_TRADEMARKS_ANDROID"), aboutText);

    }

    public override void Start()
    {

        LocalizeTrademark();

        // Set before base.Start runs; registration for touches is done by the AddAfter call below,
        // which puts this pane after GUIController in the touch order.
        registerForTouch = false;

        base.Start();

        TouchControl.instance.AddAfter(typeof(GUIController), this);


        // The checkbox starts from the saved analytics flag; without a SettingsPane it keeps its
        // serialized value and toggles are not saved.
        if (settings) privacyChecked = settings.analyticsOn;
        else Debug.Log("No SettingsPane, can't load/save analytics settings");

        foreach (GUIElement elem in elemSize.Keys)
        {
            if (elem.GetComponent<GUITexture>())
            {
                
                // The text boxes are hidden because they only supply a rect for OnGUI; the text
                // itself is drawn by GUILayout.
                if (elem.name == "TextBox")
                {

                    textBox = elem as GUITexture;

                    textBox.GetComponent<GUITexture>().gameObject.SetActive(false);

                }

                if (elem.name == "PrivacyTextBox")
                {

                    privacyTextBox = elem as GUITexture;

                    privacyTextBox.GetComponent<GUITexture>().gameObject.SetActive(false);

                }

                if (elem.name == "PrivacyCheckbox")
                {

                    privacyCheckbox = elem as GUITexture;
                    // The checkbox carries its own SlidePane, whose open state and Update are
                    // driven from this pane.
                    privacyCheckSlide = elem.gameObject.GetComponent("SlidePane") as SlidePane;

                }

            }
        }


    }



    public virtual void OnGUI()
    {

        // Nothing is drawn until Start has found the TextBox; privacyTextBox and privacyCheckbox
        // are used without checks, so the scene must contain them too.
        if (textBox && enabled && open)
        {

            Rect rect = textBox.pixelInset;
            // pixelInset counts from the bottom of the screen and GUI rects from the top, so y is
            // flipped: on a 600 high screen an inset at y 100 and 200 tall becomes y 300.
            rect.y = Util.screen.height - rect.y - rect.height;

            textStyle.fixedWidth = rect.width * 0.95f;
            // Font size scales from a base of 12, and the alpha follows elemAlpha so the text
            // fades along with the pane.
            textStyle.fontSize = (int)(12 * FontSizeFactor);
            textStyle.normal.textColor = new Color(0, 0, 0, elemAlpha.V());
            GUILayout.BeginArea(rect);
            
            // GUIStyle.none hides both scrollbars, so scrolling comes only from scrollPosition as
            // set by Move and Update.
            scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUIStyle.none, GUIStyle.none);
            
            GUILayout.Label(textString, textStyle);

            GUILayout.EndScrollView();

            GUILayout.EndArea();



            rect = privacyTextBox.pixelInset;
            rect.y = Util.screen.height - rect.y - rect.height;


            GUI.Label(rect, privacyText, textStyle);

            privacyCheckbox.texture = (privacyChecked) ? checkedImage : uncheckedImage;





        }

        // Runs even when nothing is drawn, so closing this pane also closes the checkbox slide.
        if (privacyCheckSlide != null) privacyCheckSlide.open = open;

        
    }

    public override void Update()
    {

        base.Update();

        if (privacyCheckSlide != null) privacyCheckSlide.Update();

        // Flings only while no finger is held; with inertia 0.5 a velocity of 100 becomes 50, 25
        // and so on, and is zeroed once it falls below 0.01.
        if (fingerOne == null && velocity != 0)
        {

            scrollPosition += new Vector2(0, velocity * Time.deltaTime);
            velocity *= inertia;

            if (Mathf.Abs(velocity) < 0.01f) velocity = 0;


        }



    }

    public override bool Touch(Finger finger, int catchOrder)
    {

        // Only claims a touch on the first catch pass.
        if (catchOrder > 0) return false;

        if (enabled && open)
        {

            velocity = 0;

            // A tap outside the pane's own texture closes it, and the touch is still consumed.
            if (!GetComponent<GUITexture>().HitTest((Vector3) finger.position))
            {

                open = false;


            } 
            else if (privacyCheckbox.HitTest((Vector3) finger.position))
            {
                privacyChecked = !privacyChecked;

                //Update analytics settings

                if (!privacyChecked)
                {
                    // Switching off logs the event before disabling logging, and switching on
                    // enables logging before logging the event, so the switch is recorded in both
                    // directions.
                    Mixpanel.LogAnalyticsCollectionSwitched("off");
                    Mixpanel.LoggingEnabled = false;

                    if (settings)
                    {
                        // Opting out also clears showLicenseOnUpdate; the settings are saved here
                        // and again below.
                        settings.showLicenseOnUpdate = false;
                        settings.SaveSettings();
                    }
                }
                else
                {
                    Mixpanel.LoggingEnabled = true;
                    Mixpanel.LogAnalyticsCollectionSwitched("on");
                }

                //Update settings object and save
                if (settings)
                {
                    settings.analyticsOn = privacyChecked;
                    settings.SaveSettings();
                }


            }
            
            
            else if (fingerOne == null) fingerOne = finger;

            // Any other touch inside the pane starts a drag only if none is running, so later
            // fingers are consumed but not tracked; every touch while open returns true, including
            // the one that closes the pane.
            return true;

        }
        
        return false;
    }

    public override bool Move(Finger finger, int catchOrder) {


        // Once a drag has started, movement from any finger scrolls the text.
        if(fingerOne != null){
			
			float deltaPos = finger.deltaPosition.y;

			scrollPosition += new Vector2(0, deltaPos);

            // Velocity is a running average that weights the old value 3 to 1 against the frame
            // delta scaled by 40; a delta of 4 from rest gives 4*40*0.25 = 40.
            velocity = deltaPos * 40 * 0.25f + velocity * 0.75f;

		}
			
		return true;

	}

    public override bool Stationary(Finger finger, int catchOrder) {

        return true;

    }

    public override bool End(Finger finger, int catchOrder) {

		// Only the finger that started the drag can end it, and ending it lets Update begin the
		// fling.
		if(fingerOne != null && finger.fingerId == fingerOne.fingerId) fingerOne = null;
				
		return true;

	}

	public override bool Cancel(Finger finger, int catchOrder) {
		
		// A cancelled touch is handled the same as a lifted finger.
		return End(finger, catchOrder);
	}


}
