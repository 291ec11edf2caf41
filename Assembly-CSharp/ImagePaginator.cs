/*
 * Shows a row of images side by side in a horizontal strip that the user drags with one finger,
 * settling on one page at a time and lighting the matching page dot. Init builds one child
 * GUITexture per image, spaced one strip width apart, and hides this component's own texture;
 * Destroy removes the children and shows it again. Touch claims a finger that lands inside the
 * strip, Move shifts xPosition with damping past either end, and End picks the page to settle on.
 * Update moves xPosition toward that page while no finger drags, then repositions every child.
 */
using UnityEngine;

[System.Serializable]
[RequireComponent(typeof(GUITexture))]
public class ImagePaginator : Controller {
	
	public Texture2D[] images= new Texture2D[0]{};
	public GUITexture[] pageDots= new GUITexture[0]{};
	public Texture2D pageDotOn= null;
	public Texture2D pageDotOff= null;
	public Camera cropCamera= null;
	public string layer= "";
	/// <summary>
	/// Pixel inset of this component's own GUITexture, read in Init; gives each page's size and the
	/// strip's screen area.
	/// </summary>
	private Rect guiRect= new Rect();
	private GUITexture[] imageTextures= new GUITexture[0]{};
	private Finger dragFinger= null;
	/// <summary>
	/// Offset in pixels of page 0; 0 shows page 0 and -k*width shows page k.
	/// </summary>
	private float xPosition= 0;
	private float targetXPosition= 0;
	private float minXPosition= 0;
	private float maxXPosition= 0;
	private bool hasInit= false;
	private float swipeVelocity= 10;
	private int startIndex= 0;

	public void Start() {
		TouchControl.instance.AddFirst(this); 
	}

	public virtual void Init() {
		Debug.Log("Init");

		guiRect = GetComponent<GUITexture>().pixelInset;

		// A repeated Init first removes the children built by the previous one.
		if (this.hasInit)
			this.Destroy();
		imageTextures = new GUITexture[images.Length];

		for (int i=0; i<images.Length; i++) {
			if (imageTextures[i] != null)
				Destroy(imageTextures[i].gameObject);
			
			GameObject imgObj = new GameObject("ImageObject "+i);
			imgObj.transform.position = this.transform.position;
			imgObj.transform.parent = this.transform;
			// Zero scale leaves pixelInset alone to set each child's on-screen size.
			imgObj.transform.localScale = Vector3.zero;
			imgObj.layer = LayerMask.NameToLayer(layer);
			imageTextures[i] = imgObj.AddComponent<GUITexture>();
			
			imageTextures[i].texture = images[i];
			imageTextures[i].pixelInset = guiRect;

			float tx= i*guiRect.width;
			Rect inset = imageTextures[i].pixelInset;
			inset.x = tx;
			imageTextures[i].pixelInset = inset;
		}

		// Aligns the crop camera's viewport horizontally with the strip, keeping its y and height.
		Rect cropRect = cropCamera.pixelRect;
		cropRect.x = guiRect.x;
		cropCamera.pixelRect = cropRect;
		cropRect = cropCamera.pixelRect;
		cropRect.width = guiRect.width;
		cropCamera.pixelRect = cropRect;
		xPosition = 0;
		targetXPosition = 0;
		maxXPosition = 0;
		// With 3 images 200 px wide, the last page is reached at -400.
		minXPosition = -1*(images.Length-1)*guiRect.width;

		GetComponent<GUITexture>().enabled = false;
		this.hasInit = true;
	}

	public virtual void SetImage(Texture2D texture, int index) {
		if (index < 0 || index >= images.Length) {
			Debug.Log("Invalid image index: " + index);
			return;
		}

		images[index] = texture;
		// Before Init, only the array changes; the next Init picks up the new texture.
		if (index < imageTextures.Length && imageTextures[index] != null)
			imageTextures[index].texture = texture;
	}

	public virtual void Destroy() {
		Debug.Log("Destroy");

		if (imageTextures != null) {
			for (int i=0; i<imageTextures.Length; i++) {
				if (imageTextures[i] != null)
					Destroy(imageTextures[i].gameObject);
			}
		}

		GetComponent<GUITexture>().enabled = true;
		this.hasInit = false;
	}

	public virtual void Update() {
		if (!this.hasInit)
			return;

		// Each frame covers deltaTime*10 of the remaining distance, about 17% at 60 fps.
		if (this.dragFinger == null)
			this.xPosition = Mathf.Lerp(this.xPosition, this.targetXPosition, Time.deltaTime * 10);

		int i;
		for (i=0; i<imageTextures.Length; i++) {
			float x= this.xPosition+i*guiRect.width;
			Rect inset = imageTextures[i].pixelInset;
			inset.x = x;
			imageTextures[i].pixelInset = inset;
		}

		int index = GetActiveIndex();
		// Dragging past either end can yield -1 or images.Length, so the dot index is clamped.
		index = Mathf.Clamp(index, 0, images.Length-1);

		for (i=0; i<pageDots.Length; i++) {
			if (i == index)
				pageDots[i].texture = pageDotOn;
			else
				pageDots[i].texture = pageDotOff;
		}
	}

	public override bool Touch(Finger finger, int catchOrder) {
		// Only a finger with catchOrder 0 inside the strip starts a drag, and only one at a time.
		if (this.hasInit && catchOrder == 0 && this.dragFinger == null && guiRect.Contains(finger.position)) {
			this.dragFinger = finger;
			this.startIndex = GetActiveIndex();
			return true;
		}

		// Tapping a dot sets that page as the target, and Update eases to it.
		for (int i=0; i<pageDots.Length; i++) {
			if (pageDots[i].HitTest(finger.position)) {
				this.targetXPosition = -i*guiRect.width;
				return true;
			}
		}
		
		return false;
	}

	public override bool Move(Finger finger, int catchOrder) {
		if (finger == this.dragFinger) {
			float xDiff= finger.deltaPosition.x;

			// Past either end, movement fades to zero over 10% of the screen width; on a 1000 px
			// screen, a move ending 50 px beyond maxXPosition is halved, and one ending 100 px or
			// more beyond it is dropped.
			float bounds = 0.1f*Screen.width;
			if (this.xPosition+xDiff > this.maxXPosition)
				xDiff *= Mathf.Max(1 - (this.xPosition+xDiff - this.maxXPosition)/bounds, 0);
			if (this.xPosition+xDiff < this.minXPosition)
				xDiff *= Mathf.Max(1 - (this.minXPosition - (this.xPosition+xDiff))/bounds, 0);

			this.xPosition += xDiff;

			return true;
		}

		return false;
	}

	public override bool Stationary(Finger finger, int catchOrder) {
		// Treated like a move, so a held finger keeps its claim on the drag.
		return this.Move(finger, catchOrder);
	}

	public override bool End(Finger finger, int catchOrder) {
		if (finger == this.dragFinger) {
			this.dragFinger = null;

			int i = GetActiveIndex();
			// A fast flick only counts if the drag has not already crossed into another page;
			// speed is centimetres per second, and beyond 10 it steps one page against the swipe
			// direction, so a quick leftward swipe (negative) moves to the next page.
			if (i == this.startIndex) {
				float swipe = (Util.PixelsToCm((int)(finger.position.x-finger.startPosition.x))) / (Time.time - finger.startTime);
				if (Mathf.Abs(swipe) > this.swipeVelocity) {
					int dir = (int)(-Mathf.Sign(swipe));
					i = Mathf.Clamp(i+dir, 0, images.Length-1);
				}
			}

			this.targetXPosition = -i*guiRect.width;

			return true;
		}

		return false;
	}

	public virtual bool Cancelled(Finger finger, int catchOrder) {
		return this.End(finger, catchOrder);
	}

	public virtual int GetActiveIndex() {
		// Rounds to the nearest page; at width 200, xPosition -250 gives floor(350/200)=1 and -310
		// gives floor(410/200)=2.
		return Mathf.FloorToInt((-this.xPosition+guiRect.width*.5f)/guiRect.width);
	}
}
