/*
 * Drives one selector cell: a thumbnail quad, a plain button, an optional buy button with price
 * text, and a frame with a back panel. Start applies the thumbnail size and records the original
 * button and text scales, and later ButtonOn and BuyButtonOn scales are multiplied against those.
 * Hit casts a ray from the editor camera against the thumbnail and button colliders. The
 * coroutines animate a texture swap and fade clones of the thumbnail or frame. Update destroys the
 * frame clone that FadeThumbnailIn hands over, one frame after the fade ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class SelectorCube : MonoBehaviour {
    public GameObject thumbnailObject;
    public GameObject buttonObject;
    public GameObject buyButton;
    public TextMesh buyText;
    public GameObject frameObject;
    public GameObject backObject;

    public float thumbnailSize;
    public float thumbnailMinScale;

    [HideInInspector]
    public Vector3 targetPosition;
    /// <summary>
    /// True while SwapTexture is running.
    /// </summary>
    [HideInInspector]
    public bool swapping = false;

    List<GameObject> gridCubes = new List<GameObject>();
    bool isEnabled;
    Vector3 thumbnailPosition;


    /// <summary>
    /// Frame clone left by FadeThumbnailIn for Update to destroy.
    /// </summary>
    GameObject destroyClone;
    Vector3 origButtonScale = Vector3.one;
    Vector3 origBuyButtonScale = Vector3.one;
    Vector3 origBuyTextScale = Vector3.one;
    /// <summary>
    /// Font size captured on the first BuyButtonOn call, so later shrinking starts from the base
    /// size and does not compound.
    /// </summary>
    int originalFontSize;
    /// <summary>
    /// Last price whose font size was worked out; while empty, the original font size has not yet
    /// been captured.
    /// </summary>
    string scaledPrice;

    public void Start() {
        thumbnailPosition = thumbnailObject.transform.position;
        // Only x and y are set to thumbnailSize; z is kept.
        thumbnailObject.transform.localScale = new Vector3(thumbnailSize, thumbnailObject.transform.localScale.y, thumbnailObject.transform.localScale.z);
        thumbnailObject.transform.localScale = new Vector3(thumbnailObject.transform.localScale.x, thumbnailSize, thumbnailObject.transform.localScale.z);

        // Recorded before any ButtonOn call, so scale factors apply to the originals rather than
        // piling up.
        origButtonScale = buttonObject.transform.localScale;
        if (buyButton != null) origBuyButtonScale = buyButton.transform.localScale;
        if (buyText != null) origBuyTextScale = buyText.gameObject.transform.localScale;
    }

    public void Update() {
        if (destroyClone != null) {
            // Destroy is deferred to a frame after FadeThumbnailIn ends.
            Destroy(destroyClone);
            destroyClone = null;
        }
    }

    public bool Hit(Vector2 position, bool buttonOnly) {
        // Inactive cubes never report a hit.
        if (gameObject.activeInHierarchy == false) {
            return false;
        }
        Ray ray = StateControl.editorCamera.ScreenPointToRay(position);
        RaycastHit hit = new RaycastHit();
        if (buttonOnly) {
            // Ray length is 1000 units.
            return buttonObject.GetComponent<Collider>().Raycast(ray, out hit, 1000);
        } else {
            // Tests the thumbnail first, then the button; true if either is struck.
            var hitImage = thumbnailObject.GetComponent<Collider>().Raycast(ray, out hit, 1000);
            if (!hitImage) {
                return buttonObject.GetComponent<Collider>().Raycast(ray, out hit, 1000);
            }
            return hitImage;
        }
    }

    public bool Hit(Vector2 position) {
        return Hit(position, false);
    }

    public void SetThumbnail(Texture2D thumbnail) {
        //set thumbail
        if (thumbnailObject.GetComponent<Renderer>().material.mainTexture == null || thumbnailObject.GetComponent<Renderer>().material.mainTexture != thumbnail) {
            thumbnailObject.GetComponent<Renderer>().material.mainTexture = thumbnail;
        }
    }


    /// <summary>
    /// Shrinks at 3 units per second from the current x scale to zero, sets the texture while
    /// invisible, then grows back to 1; from full size each half takes about a third of a second.
    /// </summary>
    public IEnumerator SwapTexture(Texture2D texture, bool swapButton) {
        swapping = true;

        var scaleSpeed = 3;
        var scale = new float();
        while (true) {
            // The x component stands for the whole scale, since the scale is set uniformly.
            scale = transform.localScale.x - Time.deltaTime * scaleSpeed;
            if (scale <= 0) {
                transform.localScale = Vector3.zero;

                thumbnailObject.GetComponent<Renderer>().material.mainTexture = texture;

                // Also brings the plain button back in place of the buy controls.
                if (swapButton == true) {
                    if (buyButton != null) buyButton.SetActive(false);
                    if (buyText != null) buyText.gameObject.SetActive(false);
                    buttonObject.SetActive(true);
                }
                break;
            }
            transform.localScale = Vector3.one * scale;
            yield return null;
        }


        while (true) {
            scale = transform.localScale.x + Time.deltaTime * scaleSpeed;
            if (scale >= 1) {
                // Snaps to exactly one so the overshoot of the last step is dropped.
                transform.localScale = Vector3.one;
                break;
            }
            transform.localScale = Vector3.one * scale;
            yield return null;
        }
        swapping = false;
    }

    public void Enable() {
        gameObject.SetActive(true);
        isEnabled = true;
    }

    public void Disable() {
        gameObject.SetActive(false);
        isEnabled = false;
    }

    public IEnumerator FadeThumbnailOut(float time) {
        // The clone is parented to the frame's parent while its local scale is copied, then
        // unparented so it keeps that world pose.
        var thumbnailClone = (GameObject)Instantiate(thumbnailObject);
        thumbnailClone.transform.position = frameObject.transform.position;
        thumbnailClone.transform.rotation = frameObject.transform.rotation;
        thumbnailClone.transform.parent = frameObject.transform.parent;
        thumbnailClone.transform.localScale = frameObject.transform.localScale;
        thumbnailClone.transform.parent = null;

        // The thumbnail needs a child named "Frame" that has a child named "Back".
        var frameClone = thumbnailClone.transform.Find("Frame").gameObject;
        var backClone = frameClone.transform.Find("Back").gameObject;

        float fadeTimer = 0;
        float fadeTime = time;

        var backAlpha = backClone.GetComponent<Renderer>().material.color.a;
        var frameAlpha = frameClone.GetComponent<Renderer>().material.color.a;

        while (fadeTimer < fadeTime) {
            fadeTimer += Time.deltaTime;
            // Goes linearly from 1 to 0; with time 0.5, after 0.25 s p is 0.5.
            float p  = (fadeTime - fadeTimer) / fadeTime;

            Color c = thumbnailClone.GetComponent<Renderer>().material.color;
            c.a = p;
            thumbnailClone.GetComponent<Renderer>().material.color = c;

            // Back and frame fade from their own starting alpha rather than from 1.
            var a = backAlpha * (fadeTime - fadeTimer) / fadeTime;
            var b = backClone.GetComponent<Renderer>().material.color;
            b.a = a;
            backClone.GetComponent<Renderer>().material.color = b;

            var d = frameAlpha * (fadeTime - fadeTimer) / fadeTime;
            var e = frameClone.GetComponent<Renderer>().material.color;
            e.a = d;
            frameClone.GetComponent<Renderer>().material.color = e;
            yield return null;
        }

        Destroy(thumbnailClone);

    }
    public IEnumerator FadeThumbnailIn(float time) {
        // Instantiate copies the active state, so the clone is activated below in case the frame
        // is off.
        var frameClone = (GameObject)Instantiate(frameObject);
        frameClone.transform.position = frameObject.transform.position;
        frameClone.transform.rotation = frameObject.transform.rotation;
        frameClone.transform.parent = frameObject.transform.parent;
        frameClone.transform.localScale = frameObject.transform.localScale;
        frameClone.transform.parent = null;
        var backClone = frameClone.transform.Find("Back").gameObject;
        frameClone.SetActive(true);

        float fadeTimer = 0;
        float fadeTime = time;

        var a = 0;
        var b = backClone.GetComponent<Renderer>().material.color;
        b.a = a;
        // The back panel is made fully transparent at once while the frame alpha ramps from 0 to
        // 1.
        backClone.GetComponent<Renderer>().material.color = b;

        while (fadeTimer < fadeTime) {
            fadeTimer += Time.deltaTime;
            float p = fadeTimer / fadeTime;

            Color c = frameClone.GetComponent<Renderer>().material.color;
            c.a = p;
            frameClone.GetComponent<Renderer>().material.color = c;
            yield return null;
        }

        // Handed to Update for destruction on a later frame.
        destroyClone = frameClone;

    }
    public void ButtonOff() {
        if (buttonObject) buttonObject.SetActive(false);
        if (buyButton != null) buyButton.SetActive(false);
        if (buyText != null) buyText.gameObject.SetActive(false);
    }

    public void ButtonOn(Texture2D texture, float scale) {
        buttonObject.GetComponent<Renderer>().material.mainTexture = texture;

        // Scales x and y from the recorded original and keeps the original z.
        buttonObject.transform.localScale = new Vector3(origButtonScale.x * scale, origButtonScale.y * scale, origButtonScale.z);
        buttonObject.SetActive(true);

        if (buyButton != null) buyButton.SetActive(false);
        if (buyText != null) buyText.gameObject.SetActive(false);
    }

    public void ButtonOn(float scale) {
        buttonObject.SetActive(true);
        buttonObject.transform.localScale = new Vector3(origButtonScale.x * scale, origButtonScale.y * scale, origButtonScale.z);

        if (buyButton != null) buyButton.SetActive(false);
        if (buyText != null) buyText.gameObject.SetActive(false);
    }

    public void BuyButtonOn(string price, float scale) {
        // No null checks here, so buyButton and buyText must be assigned.
        buyButton.SetActive(true);
        buyButton.transform.localScale = new Vector3(origBuyButtonScale.x * scale, origBuyButtonScale.y * scale, origBuyButtonScale.z);

        buyText.gameObject.SetActive(true);
        buyText.gameObject.transform.localScale = new Vector3(origBuyTextScale.x * scale, origBuyTextScale.y * scale, origBuyTextScale.z);
        buyText.text = price;

        var maxUnscaledLength = 5;
        // The font size is only worked out again when the price changes.
        if (price != scaledPrice) {
            if (string.IsNullOrEmpty(scaledPrice)) {
                originalFontSize = buyText.fontSize;
            }

            if (buyText.text.Length > maxUnscaledLength) {
                // Each character past five shrinks the font by 10%: a 7-character price gives 0.9²
                // = 0.81, so size 40 becomes 32 after truncating 32.4.
                buyText.fontSize = (int)(originalFontSize * Mathf.Pow(0.9f, buyText.text.Length - maxUnscaledLength));
            } else {
                buyText.fontSize = originalFontSize;
            }

            scaledPrice = price;
        }


        // The plain button is hidden while the buy controls show.
        if (buttonObject) buttonObject.SetActive(false);
    }

    public void FrameOff() {
        frameObject.SetActive(false);
    }

    public void FrameOn() {
        frameObject.SetActive(true);
    }
}
