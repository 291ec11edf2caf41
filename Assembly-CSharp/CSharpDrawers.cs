/*
 * Touch-driven GUI pieces for sliding panes and drawers: a button pane that pulses and swaps
 * textures, a kit purchase pane, construction and detail-mode overlays, a colour drawer root and
 * the drawer items its levels hold. Touch events arrive as Touch, Tap, Move, Stationary, End and
 * Cancel calls that carry a Finger and a catch order. ButtonPane claims a finger in Touch and then
 * answers only for that finger until End or Cancel releases it. BuyPane asks the store for a
 * purchase or restore, sets StateControl.transition while it waits, and reports the outcome to its
 * PurchaseCallback from Close. ConstructionGUI and DetailGUI size their textures from screen
 * fractions in Start and move them every Update, while ColorDrawerRoot pushes the first drawer
 * level's selection into a colour set.
 */
using System;
using System.Text;
using UnityEngine;
using CompilerGenerated;
using Boo.Lang;

/// <summary>
/// Button on a SlidePane whose state runs Still, then Touched, then Tapped or Dragging, then back
/// to Still; paneRect is moved toward PulseRect on a tap or drag, and End only animates it back
/// from Dragging.
/// </summary>
[Serializable]
public class ButtonPane : SlidePane
{
	// the default 'glow' and 'pulse' effect when you tap it
	public float pulseSize = 0.05f;
	/// <summary>
	/// Seconds given to the tap pulse; a drag uses half of this to grow and at most half of it to
	/// shrink back.
	/// </summary>
	public float pulseTime = 0.1f;
	public bool touchable = true; // can we touch this ? Dynamically changable.
	public bool draggable = false; // should we be openable by dragging ?
	/// <summary>
	/// The point of paneOpenRect that stays fixed when PulseRect enlarges the pane.
	/// </summary>
	public ScaleOrigin pulseOrigin = ScaleOrigin.Center;
	
	// An alternate texture that the button can switch to
	public Texture2D altTexture;
	/// <summary>
	/// Set and cleared by SetAltTexture and ResetTexture, and checked by both so that a repeated
	/// call cannot save the alternate texture into origTexture.
	/// </summary>
	public bool altTextureOn;
	
	// Or an inactive texture (for backward pane button stop going through)
	public Texture2D inactiveTexture;
	/// <summary>
	/// Shares origTexture with the alternate texture, so whichever of SetAltTexture and
	/// SetInactiveTexture ran last decides what the reset methods put back.
	/// </summary>
	public bool inactive;
	
	public bool crankAlpha; // should we play the drawers alpha fade slowly ?
	
	protected Finger finger = null;
	protected State state = State.Still;
	/// <summary>
	/// Touched means the finger is claimed but not yet a tap or a drag; Tapped means the pulse has
	/// started; Dragging means a draggable press is held at the enlarged rect.
	/// </summary>
	[Serializable]
	public enum State
	{
		Still,
		Touched,
		Tapped,
		Dragging
	}
	
	// When altTextureOn is false, then we record the original texture so we can revert to it
	protected Texture2D origTexture;
	
	public override void Update () {
		base.Update ();
		if (crankAlpha) {
			// The alpha is multiplied by 1.8 on every frame that crankAlpha is set, so 0.5 becomes
			// 0.9 and then 1.62; nothing here clamps it.
			float alpha = 1.8F * GetComponent<GUITexture>().color.a;
			Color tmpColor = GetComponent<GUITexture>().color;
			tmpColor.a = alpha;
			GetComponent<GUITexture>().color = tmpColor;
		}
	}
	
	/// <summary>
	/// Each check runs only if the one before it passed, so an inactive, untouchable or closed
	/// button is never hit-tested against its texture.
	/// </summary>
	public virtual bool Hit (Vector2 position) {
		bool hit = gameObject.activeInHierarchy;
		if (hit) {
			hit = touchable;
		}
		if (hit) {
			hit = open;
		}
		if (hit) {
			hit = GetComponent<GUITexture>().HitTest(position);
		}
		return hit;
	}

    public override bool Touch(Finger finger, int catchOrder)
    {
        bool result;
        // Only catch order 0 is handled; any higher order is refused without changing finger or
        // state.
        if (catchOrder > 0)
        {
            result = false;
        }
        else
        {
            if (Hit(finger.position))
            {
                this.finger = finger;
                this.state = ButtonPane.State.Touched;
                // A non-draggable button pulses at once, while a draggable one stays Touched until
                // Move sees the finger stop being a potential tap.
                if (!this.draggable)
                {
                    this.Tap(finger, catchOrder);
                }
                result = true;
            }
            else
            {
                result = false;
            }
        }
        return result;
    }

    public override bool Tap(Finger finger, int catchOrder)
    {
        bool result;
        if (catchOrder > 0)
        {
            result = false;
        }
        else
        {
            // A second tap while already Tapped leaves the running pulse alone, yet the tap is
            // still reported as taken.
            if (this.state != ButtonPane.State.Tapped)
            {
                // Set receives the open rect, the enlarged rect, pulseTime and the current time;
                // End passes the rects in reverse order.
                this.paneRect.Set(this.paneOpenRect, this.PulseRect(), this.pulseTime, Time.time);
                this.paneRect.timeWarp = Interpol.SineSharpPulse;
                this.state = ButtonPane.State.Tapped;
            }
            result = true;
        }
        return result;
    }

    /// <summary>
    /// A resting finger is handled like a moving one, so it can also turn a draggable press into a
    /// drag.
    /// </summary>
    public override bool Stationary(Finger finger, int catchOrder)
    {
        return this.Move(finger, catchOrder);
    }

    public override bool Move(Finger finger, int catchOrder)
    {
        bool result;
        // Only the finger stored by Touch counts; any other finger gets false so other handlers
        // can take it.
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(finger, this.finger))
        {
            if (this.draggable && this.state == ButtonPane.State.Touched && !finger.PotentialTap())
            {
                // The drag grows the pane in half of pulseTime, and because state becomes Dragging
                // this runs once per press.
                this.paneRect.Set(this.paneOpenRect, this.PulseRect(), this.pulseTime * 0.5f, Time.time);
                this.paneRect.timeWarp = Interpol.IdentityTimewarp;
                this.state = ButtonPane.State.Dragging;
            }
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }

    public override bool End(Finger finger, int catchOrder)
    {
        bool result;
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(this.finger, finger))
        {
            if (this.state == ButtonPane.State.Dragging)
            {
                // The shrink time is scaled by how far the grow got: with pulseTime 0.1 and
                // Position() reading 0.6, the return takes 0.1 * 0.5 * 0.6 = 0.03 s.
                this.paneRect.Set(this.PulseRect(), this.paneOpenRect, this.pulseTime * 0.5f * this.paneRect.Position(), Time.time);
            }
            // Every end of the owned finger returns to Still and releases it, so the next Touch
            // can claim a new finger.
            this.state = ButtonPane.State.Still;
            this.finger = null;
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }

    public override bool Cancel(Finger finger, int catchOrder)
    {
        // A cancelled finger gets the same release and shrink as an ended one.
        return this.End(finger, catchOrder);
    }

    /// <summary>
    /// Scales paneOpenRect about pulseOrigin; for a rect at (100, 50) sized 200 by 100 with origin
    /// (200, 100) and pulseSize 0.05, scale is 1.05 and the result is x = 95, y = 47.5, width 210,
    /// height 105.
    /// </summary>
    private Rect PulseRect()
    {
        Rect paneOpenRect = this.paneOpenRect;
        Vector2 origin = SlidePane.ScalePoint(paneOpenRect, this.pulseOrigin);
        float scale = 1f + this.pulseSize;
        return new Rect((paneOpenRect.x - origin.x) * scale + origin.x, (paneOpenRect.y - origin.y) * scale + origin.y, paneOpenRect.width * scale, paneOpenRect.height * scale);
    }
	
	public virtual void ToggleTexture(){
		if (altTextureOn) ResetTexture();
		else SetAltTexture();
	}
	public virtual void SetAltTexture(){
		if (altTextureOn == false) {
			GUITexture button = GetComponent<GUITexture>();
			// Without a GUITexture nothing changes and the flag stays false, so a later call tries
			// again.
			if (button) {
				// origTexture is saved even when altTexture is null; the look then stays the same
				// but altTextureOn still becomes true.
				origTexture = (Texture2D) (button.texture);
				if (altTexture) {
					button.texture = altTexture;
				}
				altTextureOn = true;
			}
		}
	}
	public virtual void ResetTexture (){
		if (altTextureOn) {
			GUITexture button = GetComponent<GUITexture>();
			if (button){
				// Puts back whatever origTexture last saved, which may come from
				// SetInactiveTexture.
				button.texture = origTexture;
				altTextureOn = false;
			}
		}
	}
	public virtual void SetInactiveTexture (){
		if (inactive == false) {
			GUITexture button = GetComponent<GUITexture>();
			if (button) {
				// Same save-then-swap order as SetAltTexture; a null inactiveTexture still marks
				// the button inactive.
				origTexture = (Texture2D) button.texture;
				if (inactiveTexture){
					button.texture = inactiveTexture;
				}
				inactive = true;
			}
		}
	}
	public virtual void SetActiveTexture (){
		if (inactive) {
			GUITexture button = GetComponent<GUITexture>();
			if (button) {
				button.texture = origTexture;
				inactive = false;
			}
		}
	}
}

/// <summary>
/// Purchase pane for one kit: OpenKit fills it and resets its buttons, ButtonHit sends Buy or
/// Restore to the store, and each store callback clears the transition, restores the button look
/// and may close the pane, which reports to the callback.
/// </summary>
[Serializable]
public class BuyPane : SlidePane
{
	// The "Restore" button that appears when the buy button is hit
	public GUITexture restoreButton;
	public Texture2D restoreButtonAltTex;
	/// <summary>
	/// Normal restore texture captured in Start and put back by OpenKit and RestoreCallback after
	/// the pressed look.
	/// </summary>
	Texture2D restoreButtonTex;
	public GUIText restoreText;
	public Color restoreTextAltColor;
	Color restoreTextColor;

	// The standard buy button that appears on the buy pane
	public GUITexture buyButton;
	public Texture2D buyButtonAltTex;
	/// <summary>
	/// Normal buy texture captured in Start and put back by OpenKit and RequestCallback.
	/// </summary>
	Texture2D buyButtonTex;
	public GUIText buyText;
	public Color buyTextAltColor;
	Color buyTextColor;
	
	// A text element for containing the title of the kit being bought.
	public GUIText kitText;
	/// <summary>
	/// The id given to OpenKit; it is shown as the title, used for thumbnails, the store request
	/// and analytics, and handed back to the callback.
	/// </summary>
	string kitId;
	
	// An image element to show the kit being bought.
	public GUITexture kitImage;
	
	// The kit image will have a fixed position, size based inside of the pane.
	public int paneFixedBorder;

	/// <summary>
	/// Set by OpenKit; Close calls it with the outcome, and a null callback is allowed.
	/// </summary>
	private PurchaseCallback callback;

  /// <summary>
  /// Captures the normal looks before any button press can change them, and hides the restore
  /// controls until Buy is pressed.
  /// </summary>
  public override void Start () {
		base.Start();
		buyButtonTex = (Texture2D) buyButton.texture;
		buyTextColor = buyText.color;
		restoreButtonTex = (Texture2D) restoreButton.texture;
		restoreTextColor = restoreText.color;
		
		restoreButton.gameObject.SetActive(false);
		restoreText.gameObject.SetActive(false);
	}
	
  public override void Update () {
		base.Update();
		// Keeps the kit image inside the pane on every frame: a pane inset at x 40 and 300 wide
		// with a border of 10 gives the image x 50 and width 280; y and height are left alone.
		float imgOriginX = GetComponent<GUITexture>().pixelInset.x + paneFixedBorder;
		Rect kitImageInset = kitImage.pixelInset;
		kitImageInset.x = imgOriginX;
		kitImage.pixelInset = kitImageInset;
		float imgWidth = GetComponent<GUITexture>().pixelInset.width - 2 * paneFixedBorder;
		Rect kitWidthInset = kitImage.pixelInset;
		kitWidthInset.width = imgWidth;
		kitImage.pixelInset = kitWidthInset;
  }

  public virtual void LateUpdate () {
		if (opening) {
			// Because opening is cleared here and by Close, Init runs at most once per OpenKit,
			// and never for a pane closed before this point.
			if (elemAlpha.Position() >= 1f) {
				kitImage.GetComponent<ImagePaginator>().Init();
				opening = false;
			}
		}
		// Delivers the stored result for kitId at most once, then clears the flag.
		if (sendCallback) {
			if (callback != null) {
				callback(kitId, result);
			}
			sendCallback = false;
		}
	}

  public virtual void OpenKit (string kitId, PurchaseCallback callback) {
		// The kit and the callback are kept until the answer is delivered by Close or LateUpdate.
		this.kitId = kitId;
		this.callback = callback;
		// Clears any answer left over from an earlier kit so none is delivered for this one.
		result = false;
		sendCallback = false;

		kitText.text = kitId;
		// The paginator shows the kit's main image, then its parts; LateUpdate starts it once the
		// pane has faded in.
		ImagePaginator paginator = (ImagePaginator) kitImage.GetComponent(typeof(ImagePaginator));
		paginator.SetImage(ThumbnailLoader.GetKitImageMain(kitId), 0);
		paginator.SetImage(ThumbnailLoader.GetKitImageParts(kitId), 1);

		// The buttons start in their normal look, with the restore controls hidden.
		if (initialized) {
			buyButton.texture = buyButtonTex;
			buyText.color = buyTextColor;
			restoreButton.texture = restoreButtonTex;
			restoreText.color = restoreTextColor;
		}
		restoreButton.gameObject.SetActive(false);
		restoreText.gameObject.SetActive(false);
		// The buy and restore buttons answer through the pane's hit handler.
		hitHandler = ButtonHit;

		Mixpanel.IAP.IapPaneOpened(kitId, "purchase", string.Empty);
		open = true;
		opening = true;
	}

	/// <summary>
	/// Closing with no argument reports the kit as not bought.
	/// </summary>
	public virtual void Close() {
		Close(false);
	}

  /// <summary>
  /// Runs analytics, clears the flags, ends touches through TouchControl and destroys the
  /// paginator, all before the callback hears the outcome.
  /// </summary>
  public virtual void Close (bool success) {
		Mixpanel.IAP.IapPaneClosed();

		open = false;
		opening = false;
		TouchControl.instance.EndAll();
		( (ImagePaginator) kitImage.GetComponent(typeof(ImagePaginator))).Destroy();

		if (callback != null) {
			callback(kitId, success);
		}
	}

	/// <summary>
	/// True from OpenKit until LateUpdate starts the paginator or Close runs.
	/// </summary>
	private bool opening;
	private bool sendCallback;
	/// <summary>
	/// Answer that LateUpdate passes to the callback when sendCallback is set.
	/// </summary>
	private bool result;
	
	/// <summary>
	/// Always false, so the pane itself never claims a touch through Hit; its buttons answer
	/// through hitHandler.
	/// </summary>
	public virtual bool Hit ( Vector2 position ) {
		return false;
	}

	public virtual bool ButtonHit (SlidePane pane, string elem) {
		// A touch reaches the pane twice (from the GUI controller and as a touch controller of its
		// own); while the store is asked (transition) it is only taken.
		if (StateControl.transition) return true;
		// Buy: the button takes its pressed look, the restore controls appear and the store is
		// asked; touches wait for its answer in RequestCallback.
		if (elem == buyButton.name) {
			buyButton.texture = buyButtonAltTex;
			buyText.color = buyTextAltColor;
			restoreButton.gameObject.SetActive(true);
			restoreText.gameObject.SetActive(true);
			Mixpanel.IAP.PurchaseStarted(kitId, string.Empty);
			StateControl.transition = true;
			Prime31.Store.Purchase(kitId, RequestCallback);
			return true;
		}
		// Restore only counts while its button is visible, that is, after Buy was pressed in this
		// opening.
		if (elem == restoreButton.name && restoreButton.gameObject.activeSelf) {
			Restore(true);
			return true;
		}
		// Any other element is left for other handlers.
		return false;
	}

	public virtual void Restore (bool ok) {
		// Asks the store for an earlier purchase of the kit; RestoreCallback takes the answer.
		if (ok) {
			restoreButton.texture = restoreButtonAltTex;
			restoreText.color = restoreTextAltColor;
			Mixpanel.IAP.RestoreStarted(kitId);
			StateControl.transition = true;
			Prime31.Store.Restore(kitId, RestoreCallback);
		}
	}

	/// <summary>
	/// A restore closes the pane as a success; a failure shows an alert and leaves the pane open.
	/// </summary>
	public virtual void RestoreCallback (bool success) {	
		if (success) {
			Etcetera.OneButtonAlert(TKPLocalizationManager.Instance.GetTranslationForKey("ORDERPRINT_ACCESS_STORE_PURCHASES_RESTORED_TITLE"),
				TKPLocalizationManager.Instance.GetTranslationForKey("ORDERPRINT_ACCESS_STORE_PURCHASES_RESTORED_MESSAGE"),
				TKPLocalizationManager.Instance.GetTranslationForKey("DIALOG_BUTTON_OK"));
			Mixpanel.IAP.RestoreSucceeded(kitId);
			Close(true);
		}
		else {
			Etcetera.OneButtonAlert(TKPLocalizationManager.Instance.GetTranslationForKey("ORDERPRINT_ACCESS_STORE_RESTORE_PURCHASES_FAILED_TITLE"),
				TKPLocalizationManager.Instance.GetTranslationForKey("ORDERPRINT_ACCESS_STORE_RESTORE_PURCHASES_FAILED_MESSAGE"),
				TKPLocalizationManager.Instance.GetTranslationForKey("DIALOG_BUTTON_OK"));
			Mixpanel.IAP.RestoreCanceled(kitId);
		}
		// Runs on both outcomes: touches are taken again, the overlay returns at one unit in front
		// of the pane's z, the spinner stops and the restore button gets its normal look back.
		StateControl.transition = false;
		StateControl.SetOverlay(1f, transform.position.z-1, gameObject.layer);
		Etcetera.StopActivityView();
		restoreButton.texture = restoreButtonTex;
		restoreText.color = restoreTextColor;
	}

	public virtual void RequestCallback (bool success) {
		// The store's answer to a purchase request. A purchase closes the pane, which reports it;
		// a refusal leaves the pane open, and Close reports it when the pane is closed.
		if (success) {
			Mixpanel.IAP.PurchaseSucceeded(kitId, string.Empty);
			Close(true);
		}
		else {
			Mixpanel.IAP.PurchaseCanceled(kitId, string.Empty);
		}
		// As after a restore: the transition ends, the overlay comes back just in front of the
		// pane, the spinner stops and the buy button gets its normal look.
		StateControl.transition = false;
		StateControl.SetOverlay(1f, transform.position.z-1, gameObject.layer);
		Etcetera.StopActivityView();
		buyButton.texture = buyButtonTex;
		buyText.color = buyTextColor;
	}
}

// Construction-mode GUI
[Serializable]
public class ConstructionGUI : MonoBehaviour {
	
	/// <summary>
	/// Square exit button that Start pins to the top-left corner; it is shown only between
	/// EnterConstruction and ExitConstruction.
	/// </summary>
	public GUITexture exitButton;
	
	const float bgSize = 0.21484f; // * screen.height
	/// <summary>
	/// On a screen 1024 pixels wide, the reference image is 0.18 * 1024 = 184.32 pixels square.
	/// </summary>
	const float refSize = 0.18f; // * screen.width
	/// <summary>
	/// The exit button side; 0.078125 * 1024 gives 80 pixels.
	/// </summary>
	const float cornerSize = 0.078125f; // * screen.width
	const float paddingTop = 0.024414f; // * screen.height
	const float paddingLeft = 0.161133f; // * screen.width
	const float fontSize = 0.03125f; // * screen.width
	
	Finger buttonFinger;
	
	/// <summary>
	/// True between EnterConstruction and ExitConstruction; Start reads it so that it does not hide
	/// a button already shown.
	/// </summary>
	bool guiActive = false;
	
	// Reference stuff
	public GUITexture reference;
	public Texture2D referenceImage;
	public bool referenceOpen = false;
	bool referenceOpenStart = false;
	
	/// <summary>
	/// Seconds into the current slide; OpenReference and CloseReference reset it to 0, and Update
	/// caps it at the slide's length.
	/// </summary>
	float referenceTimer = 0;
	const float closeTime = 0.4f; // in seconds
	const float openTime = 0.48f; // in seconds
	
	Vector3 referencePosOut;
	/// <summary>
	/// Shifted by the image's own size past the top-right corner: on a 1024 by 768 screen, out is
	/// (839.68, 583.68) and in is (1024, 768).
	/// </summary>
	Vector3 referencePosIn;
  public virtual void Start () {
		Rect exitInset = exitButton.pixelInset;
		exitInset.width = (cornerSize * Util.screen.width);
		exitInset.height = exitInset.width;
		exitInset.x = 0;
		exitInset.y = Util.screen.height - exitInset.height;
		exitButton.pixelInset = exitInset;

		reference.texture = referenceImage;
		Vector2 imageSize = new Vector2 (refSize, refSize);
		Rect referenceInset = reference.pixelInset;
		referenceInset.width = imageSize.x * Util.screen.width;
		referenceInset.height = referenceInset.width;
		// Place it in the upper-right corner by default.
		referenceInset.x = Util.screen.width - referenceInset.width;
		referenceInset.y = Util.screen.height - referenceInset.height;
		reference.pixelInset = referenceInset;
		
		// Calculate open and closed positions
		referencePosOut = new Vector3 (reference.pixelInset.x, reference.pixelInset.y, 0);
		referencePosIn = referencePosOut + new Vector3 (reference.pixelInset.width, reference.pixelInset.height, 0);
		
		// If EnterConstruction ran before Start, the exit button stays enabled.
		if (!guiActive) {
			exitButton.enabled = false;
		}
	}

  public virtual void Update () {
		// move the reference image as necessary.
		Vector3 startPos = referenceOpen ? referencePosIn : referencePosOut;
		Vector3 endPos = referenceOpen ? referencePosOut : referencePosIn;
		float animTime = referenceOpen ? openTime : closeTime;
		if (referenceTimer < animTime) {
			referenceTimer += Time.deltaTime;
			// Clamping keeps the Lerp fraction at or below 1, so the image settles exactly on the
			// end position.
			referenceTimer = referenceTimer <= animTime ? referenceTimer : animTime;
		}
		// Halfway through, for example 0.24 s into the 0.48 s opening, the image sits midway
		// between the two positions.
		Vector3 refPos = Vector3.Lerp(startPos, endPos, referenceTimer / animTime);
		Rect pixelInset = reference.pixelInset;
		pixelInset.x = refPos.x;
		pixelInset.y = refPos.y;
		reference.pixelInset = pixelInset;
  }

	public virtual void EnterConstruction () {
		exitButton.enabled = true;
		reference.enabled = true;
		
		// OpenReference does nothing if the reference is already open, so entering twice does not
		// restart the slide.
		OpenReference();
		guiActive = true;
	}
	
	public virtual void ExitConstruction () {
		exitButton.enabled = false;
		reference.enabled = false;
		
		CloseReference();
		guiActive = false;
	}
	
	public virtual void OpenReference () {
		// The early return keeps a repeated call from resetting the timer and replaying the slide.
		if (referenceOpen) {
			return;
		}
		referenceOpen = true;
		referenceOpenStart = false;
		referenceTimer = 0;
	}
	
	public virtual void CloseReference () {
		if (!referenceOpen) {
			return;
		}
		referenceOpen = false;
		referenceTimer = 0;
	}
	
	/// <summary>
	/// Always false, so this GUI never claims a finger through Hit.
	/// </summary>
	public virtual bool Hit (Finger finger) {
		return false;
	}
	
	public virtual bool End (Finger finger) {
		// Reports a release only for buttonFinger lifted while still over the exit button.
		if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(finger, buttonFinger) && exitButton.HitTest(finger.position)) {
			return true;
		}
		return false;
	}
	
	public virtual void SetReference (Texture2D image) {
		// Only the texture changes; the size and position set in Start stay.
		reference.texture = image;
	}

  public virtual void Main () {
	}
}

[Serializable]
public class DetailGUI : MonoBehaviour {
	/// <summary>
	/// Its open flag follows this component's enabled state and predetail mode, and ButtonPane.Hit
	/// only passes while the button is open.
	/// </summary>
	public ButtonPane enterButton;
	public GUITexture magnifyingGlass;
	
	const float buttonSize = 0.125f; // * screen.width
	/// <summary>
	/// Side of the magnifying glass; 0.3125 * 1024 gives 320 pixels.
	/// </summary>
	const float glassSize = 0.3125f; // * screen.width
	
	bool glassActive = false;
	
	Finger enterButtonFinger;
	Finger glassFinger;
	
	/// <summary>
	/// The glass's corner minus the finger position at the moment of grab, so the glass keeps its
	/// place relative to the finger while dragged.
	/// </summary>
	Vector2 glassFingerOffset;
	const float glassRadius = 0.2f; // * screen.width
	
	PartControl selectedPart;
	/// <summary>
	/// Lets the select sound play once per newly found part instead of every frame; it is not
	/// cleared when nothing is under the glass, so coming back to the same part stays silent.
	/// </summary>
	PartControl lastSelectedPart = null;
  public virtual void Start () {
		// With x and y at 0, the pixelInset alone places the glass in screen pixels.
		Vector3 glassPosition = magnifyingGlass.transform.position;
		glassPosition.x = 0;
		glassPosition.y = 0;
		magnifyingGlass.transform.position = glassPosition;
		
		const float size = glassSize;
		Rect glassInset = magnifyingGlass.pixelInset;
		glassInset.width = (size * Util.screen.width);
		glassInset.height = glassInset.width;
		// Centres the glass: on a 1024 by 768 screen with a 320-pixel glass, x = 352 and y = 224.
		glassInset.x = Util.screen.width/2 - glassInset.width/2;
		glassInset.y = Util.screen.height/2 - glassInset.height/2;
		magnifyingGlass.pixelInset = glassInset;
		
		magnifyingGlass.enabled = false;
	}

  public virtual void Update () {
		if (glassActive == true) {
			// The centre of the glass in screen pixels.
			Vector2 position = new Vector2(magnifyingGlass.pixelInset.x + magnifyingGlass.pixelInset.width / 2, magnifyingGlass.pixelInset.y + magnifyingGlass.pixelInset.height / 2);
			
			// A part under the exact centre wins; the sphere search is only the fallback.
			selectedPart = Util.GetPartControlAtScreenPoint(position);
			if (selectedPart==null)
				selectedPart = Util.GetPartControlAtScreenSphere(position, glassRadius);
			
			// Focus is reset on every frame before the current part, if any, is focused again.
			StateControl.activeBotControl.ResetFocus();
			if (selectedPart != null) {
				StateControl.activeBotControl.FocusPart(selectedPart, 1);
				if (selectedPart != lastSelectedPart) {
					StateControl.guiAudio.Play("magnifying_glass_object_select");
					lastSelectedPart = selectedPart;
				}
			} else {
				StateControl.activeBotControl.UnfocusAll(1);
			}
		}
  }
	
	public virtual void OnEnable () {
		enterButton.open = true;
	}
	
	public virtual void OnDisable () {
		enterButton.open = false;
	}
	
	public virtual bool Hit (Finger finger) {
		// The enter button is tested first; the glass can only be grabbed while glassActive.
		if (enterButton.Hit(finger.position)) {
			enterButtonFinger = finger;
			return true;
		} else if (glassActive && magnifyingGlass.HitTest(finger.position)) {
			glassFinger = finger;
			glassFingerOffset = new Vector2(magnifyingGlass.pixelInset.x - finger.position.x, magnifyingGlass.pixelInset.y - finger.position.y);
			return true;
		}
		return false;
	}
	
	public virtual void Move (Finger finger) {
		if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(finger, glassFinger)) {
			Vector2 originOffset = new Vector2(magnifyingGlass.pixelInset.width / 2, magnifyingGlass.pixelInset.height / 2);
			Rect pixelInset = magnifyingGlass.pixelInset;
			// The clamp lets the glass move until its centre reaches a screen edge: x stays
			// between -width/2 and screen width - width/2.
			pixelInset.x = Mathf.Clamp(finger.position.x + glassFingerOffset.x, -originOffset.x, Util.screen.width - originOffset.x);
			magnifyingGlass.pixelInset = pixelInset;
			pixelInset = magnifyingGlass.pixelInset;
			pixelInset.y = Mathf.Clamp(finger.position.y + glassFingerOffset.y, -originOffset.y, Util.screen.height - originOffset.y);
			magnifyingGlass.pixelInset = pixelInset;
		}
	}
	
	public virtual bool End (Finger finger) {
		// Enter predetail only when the grabbing finger is lifted still over the button, and only
		// if that mode is not already active.
		if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(finger, enterButtonFinger) && enterButton.Hit(finger.position))
		{
			if (StateControl.mode != Modes.PREDETAIL)
			{
				StateControl.EnterPreDetailMode();
			}
		}
		else if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(finger, glassFinger))
		{
			glassFinger = null;
			// Releasing the glass enters detail mode only when Update found a part under it.
			if (selectedPart != null)
			{
				StateControl.EnterDetailMode(selectedPart);
			}
		}
		// Every end is reported as handled.
		return true;
	}

	public virtual void EnterPreDetail (){
		glassActive = true;
		magnifyingGlass.enabled = true;
		enterButton.open = false;
		// The glass is centred again on every entry, whatever position the last drag left it in.
		Rect glassInset = magnifyingGlass.pixelInset;
		glassInset.x = Util.screen.width/2 - glassInset.width/2;
		magnifyingGlass.pixelInset = glassInset;
		glassInset = magnifyingGlass.pixelInset;
		glassInset.y = Util.screen.height/2 - glassInset.height/2;
		magnifyingGlass.pixelInset = glassInset;
		StateControl.guiAudio.Play("magnifying_glass_on");
	}
	
	public virtual void ExitPreDetail (){
		glassActive = false;
		magnifyingGlass.enabled = false;
		enterButton.open = true;
		StateControl.activeBotControl.ResetFocus();
		StateControl.guiAudio.Play("magnifying_glass_off");
	}
	
	public virtual void EnterDetail (String partID) {
		glassActive = false;
		magnifyingGlass.enabled = false;
		// An empty partID falls back to the part under the glass, which must then be set.
		partID = partID == String.Empty ? selectedPart.PartID : partID;
		Mixpanel.LogEnterDetailMode(partID);
	}
	
	public virtual void ExitDetail (){
		// The glass comes back at the position it had before detail mode.
		glassActive = true;
		magnifyingGlass.enabled = true;
	}

  public virtual void Main () {
	}
}

/// <summary>
/// Colour picker drawer: the first level lists one icon per entry of colorSet.colorMaterials, and
/// while the drawer is open its selection is copied into colorSet every frame.
/// </summary>
[Serializable]
public class ColorDrawerRoot : DrawerRoot
{
	public PrintColorSet colorSet;
	
	public RealizerPane realizer;
	
	public override void Start()
	{
		base.Start();
		string path = "Drawers/Icons/3dpartycolors/";
        // Builds one sub-item per colorMaterials entry from the icons under path.
        IndexFilter layerFilter = new IndexFilter(path, "3dhubs", UnityScript.Lang.Extensions.get_length(colorSet.colorMaterials), 0);
        firstItems = layerFilter.GetSubItems();
	}

	public override void Update()
	{
		base.Update();
		if (open && levels.Count > 0)
		{
            int index = levels[0].GetSelectedIndex();
            // A selection outside 0 to length - 1, such as -1 for none, leaves colorSet on its
            // previous index.
            if (index >= 0 && index < UnityScript.Lang.Extensions.get_length(colorSet.colorMaterials))
			{
				colorSet.SetActiveIndex(index);
			}
		}
	}

	public virtual int GetSelectedID()
	{
		if (levels.Count > 0)
		{
            int index = levels[0].GetSelectedIndex();
			// The chosen colorMaterials entry is read as an int; with no valid selection the
			// result is 0.
			return !(index >= 0 && index < UnityScript.Lang.Extensions.get_length(colorSet.colorMaterials))
                ? 0
                : Boo.Lang.Runtime.RuntimeServices.UnboxInt32(colorSet.colorMaterials[index]);
		}
		else
		{
			return 0;
		}
	}

	public override void CloseAll()
	{
		Debug.Log("Enabling part removal");
		base.CloseAll();
		Mixpanel.RemotePrinting.ColorWheelTriggered(false);
		// Opening the drawer turns part removal off in the realizer, and closing turns it back on.
		realizer.DisablePartRemoval = false;
	}

	public override void OpenAll()
	{
		Debug.Log("Disabling part removal");
		base.OpenAll();
		Mixpanel.RemotePrinting.ColorWheelTriggered(true);
		realizer.DisablePartRemoval = true;
	}

	public virtual int GetSelectedPosition()
	{
		// Returns -1 while there is no second level.
		return levels.Count <= 1 ? -1 : levels[1].GetSelectedIndex();
	}

	public virtual int GetSelectedLayer()
	{
		// Returns 0 while there are no levels.
		return levels.Count <= 0 ? 0 : levels[0].GetSelectedIndex();
	}
}

/// <summary>
/// Base drawer item whose methods do nothing or answer false, so subclasses override only what they
/// use.
/// </summary>
[Serializable]
public class DrawerItem{
	[NonSerialized]
	public static float HILITE_GLOW_SPEED = 1f;
	[NonSerialized]
	public static float HILITTE_GLOW_BASE = 0.2f;
	public DrawerLevel level;
	[NonSerialized]
	protected DrawerItem[] subItems = null;
	public bool selected = false;
	public float position = 0; // [0, 1.0] position along radius
	public bool outOfArc = false;
	public bool canDeselect;
	public bool multipleSelection;

	/// <summary>
	/// null means the item has no sub-items.
	/// </summary>
	public virtual DrawerItem[] GetSubItems() {
        return null;
	}

	public virtual void SetPosition(int x, int y, int width, int height, Vector2 rootPosition) {
	}
	public virtual void SetAlpha(float a) {
	}
	public virtual Rect GetRect() {
        return new Rect();
	}
	public virtual void Clear() {
	}
	public virtual bool Touch(Finger finger) {
		return false;
	}
	public virtual bool Move(Finger finger) {
		return false;
	}
	public virtual bool End(Finger finger) {
		return false;
	}
	public virtual void Select() {
		selected = true;
	}
	public virtual void Unselect() {
		selected = false;
	}
	public virtual void Hide() {
	}
	public virtual void Show() {
	}
	public virtual bool IsHighlighted() {
		return false;
	}
	public virtual string GetIdentifier() {
		return String.Empty;
	}
}

[Serializable]
public class ListItem : DrawerItem {
	public ListItem()
	{}

	public override DrawerItem[] GetSubItems(){
		return subItems;
	}
	
	public override string GetIdentifier(){
		// Joins the sub-items' identifiers in order; sub-items "a" and "b" give "ab".
		StringBuilder sb = new StringBuilder();
        for (int i = 0; i < UnityScript.Lang.Extensions.get_length(subItems); i++){
            sb.Append(subItems[i].GetIdentifier());
        }
		return sb.ToString();
	}
}

//A button image that can be selected.
[Serializable]
public class IconItem : DrawerItem {
	/// <summary>
	/// Created by the first SetPosition and destroyed by Clear.
	/// </summary>
	GUITexture icon;
	protected string textureName;
	Vector2 touchedPosition;
	/// <summary>
	/// Suffixes added to path to name the textures: path "Drawers/Icons/x" gives
	/// "Drawers/Icons/x_selected" and "Drawers/Icons/x_unselected".
	/// </summary>
	protected string sel = "_selected";
	protected string unsel = "_unselected";

    protected string path;

    protected ItemCallback selectedCallback = null;
    protected string selectedArgument;

    protected ItemCallback unselectedCallback = null;
    protected string unselectedArgument;

    public IconItem() : base(){ }
    /// <summary>
    /// Starts from the unselected texture; the callback receives argument each time Select runs.
    /// </summary>
    public IconItem(string path, ItemCallback callback, string argument) : base(){
		this.path = path;
		textureName = path + unsel;
		selectedCallback = callback;
		selectedArgument = argument;
	}
	public virtual void SetUnselectedCallback(ItemCallback callback, string argument) {
		unselectedCallback = callback;
		unselectedArgument = argument;
	}
	
	//"icon" tag will allow this gui object to be easily removed when item un-selected.
	public override void SetPosition(int x, int y, int width, int height, Vector2 rootPosition){
		if (icon == null){
		    icon = Util.CreateGUITexture(textureName, "icon");
			// If creation fails, nothing is stored, so the next SetPosition tries again.
			if(icon == null) return;
			icon.gameObject.layer = LayerMask.NameToLayer("DrawerLayers");
		}
		// A hidden icon keeps its old rect until it is shown again.
		if(!icon.gameObject.activeSelf) return;
		icon.pixelInset = new Rect(x, y, width, height);
	}
	
	public virtual void UpdateIcon(string name){
		// The name is kept even before the icon exists, so the first SetPosition loads the latest
		// texture.
		textureName = name;
		if (icon == null) return;
		Texture2D newTex = Resources.Load(textureName, typeof(Texture2D)) as Texture2D;
		// A missing texture is logged and the current texture stays.
		if (newTex == null) {
			Debug.Log("Texture "+textureName+" not found.");
		} else {
			icon.texture = newTex;
		}
	}
	//should be handled by GUITexture alpha
	public override void SetAlpha(float a){
		Color iconColor = icon.color;
		iconColor.a = a;
		icon.color = iconColor;
	}

	public override Rect GetRect(){
		return icon.pixelInset;
	}
	public override void Clear() {
		if(icon){ 
			UnityEngine.Object.Destroy(icon.gameObject);
		}
	}
	public override bool Touch(Finger finger){
        // The start position is stored for End's tap test, and the item is claimed only when the
        // touch starts inside its rect.
        touchedPosition = finger.position;
        return GetRect().Contains(finger.position);
	}
	
	public override bool Move(Finger finger){
		return false;
	}
	public override bool End(Finger finger) {
        bool result = GetRect().Contains(finger.position);
		if (result) {
			// The tap radius is a fraction of screen width: a tapRadius of 0.02 on a 1024-wide
			// screen allows 20.48 pixels of travel.
			result = Vector2.Distance(touchedPosition, finger.position) <= finger.tapRadius * Screen.width;
		}
		// if we are within the radius when the finger goes away, we are selected.
		return result;
	}
	public override void Hide() {
        // Does nothing when the icon has not been created or is already hidden.
        if (icon && icon.gameObject.activeSelf){
            icon.gameObject.SetActive(false);
        }
	}
	public override void Show() {
        if (icon && !icon.gameObject.activeSelf) {
            icon.gameObject.SetActive(true);
        }
	}

	public override void Select(){
		// The texture swaps before the callback runs, so the callback sees the new look.
		UpdateIcon(path+sel);
		selected = true;
        if (selectedCallback != null){
            selectedCallback(selectedArgument);
        }
	}
	public override void Unselect(){
		UpdateIcon(path+unsel);
		selected = false;
		if(unselectedCallback != null){
			unselectedCallback(unselectedArgument);
		}
	}
	
	/// <summary>
	/// The identifier is the texture path without its suffix.
	/// </summary>
	public override string GetIdentifier(){
		return path;
	}
}
