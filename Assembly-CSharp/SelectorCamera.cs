/*
 * Shrinks this camera's viewport by an offset taken from a GUI texture's pixel inset, so the
 * rendered view follows that texture as it slides. Start fetches the two thumbnail containers by
 * scene name, and it must run before OnPreCull uses them. Each frame before culling, OnPreCull
 * computes the viewport rect, assigns it, and then asks both containers to refresh their camera
 * positions. GetWidth repeats only the horizontal part of that calculation.
 */
using UnityEngine;

[System.Serializable]
public class SelectorCamera : MonoBehaviour {
    public Vector2 cameraOffset;
    /// <summary>
    /// Base viewport in normalized 0..1 coordinates; the offset is taken off its edges.
    /// </summary>
    public Rect cameraRect = new Rect(0, 0, 1, 1);

    public GUITexture targetGUITexture;
	
    public ThumbnailContainer creationThumbnailContainer;
    public ThumbnailContainer blueprintThumbnailContainer;

    public void Start() {
        // Both objects must exist under these exact names when Start runs.
        creationThumbnailContainer = (ThumbnailContainer)GameObject.Find("ThumbnailContainerCreation").GetComponent(typeof(ThumbnailContainer));
        blueprintThumbnailContainer = (ThumbnailContainer)GameObject.Find("ThumbnailContainerBlueprint").GetComponent(typeof(ThumbnailContainer));
    }

    public void OnPreCull() {
        Rect finalRect = new Rect(0, 0, 1, 1);
        Vector2 factor = Vector2.one;
        // Negated inset as a fraction of screen width: an inset x of -200 on a 1000-wide screen
        // gives an offset of 0.2.
        cameraOffset.x = -targetGUITexture.pixelInset.x / Util.screen.width;

        // Vertical
        if (cameraOffset.y >= 0) {
            finalRect.height = cameraRect.height - cameraOffset.y;
            factor.y = 1;
            finalRect.y = cameraRect.y;
        } else {
            finalRect.y = cameraRect.y - cameraOffset.y;
            finalRect.height = cameraRect.height + cameraOffset.y;
            factor.y = -1;
        }

        // Horizontal
        if (cameraOffset.x >= 0) {
            finalRect.width = cameraRect.width - cameraOffset.x;
            factor.x = 1;
            finalRect.x = cameraRect.x;
        } else {
            finalRect.x = cameraRect.x - cameraOffset.x;
            finalRect.width = cameraRect.width + cameraOffset.x;
            factor.x = -1;
        }

        // Keeps the viewport from reaching zero or negative size and keeps the 1/width and
        // 1/height terms finite.
        if (finalRect.width < 0.0001f) finalRect.width = 0.0001f;
        if (finalRect.height < 0.0001f) finalRect.height = 0.0001f;

        Matrix4x4 cameraMatrix = GetComponent<Camera>().projectionMatrix;
        GetComponent<Camera>().rect = finalRect;

        Matrix4x4 guiMatrix = Matrix4x4.TRS(
            new Vector3(factor.x * (-1 / finalRect.width + 1), factor.y * (-1 / finalRect.height + 1), 0),
            Quaternion.identity,
            new Vector3(1 / finalRect.width, 1 / finalRect.height, 1)
        );

        // Runs after the new rect is assigned, so the containers see this frame's viewport.
        creationThumbnailContainer.UpdateCameraPosition();
        blueprintThumbnailContainer.UpdateCameraPosition();
    }

    /// <summary>
    /// Returns the same clamped width that OnPreCull would assign, without touching the camera,
    /// though it also updates cameraOffset.x.
    /// </summary>
    public float GetWidth() {
        float finalWidth = new float();
        cameraOffset.x = -targetGUITexture.pixelInset.x / Util.screen.width;
        if (cameraOffset.x >= 0) {
            finalWidth = cameraRect.width - cameraOffset.x;
        } else {
            finalWidth = cameraRect.width + cameraOffset.x;
        }
        if (finalWidth < 0.0001f) finalWidth = 0.0001f;
        return finalWidth;
    }

}
