/*
 * Sizes its GUITexture to a square 9.5% of the screen width once at start, then pins it to the
 * screen corner chosen by top and left.
 */
using UnityEngine;

[System.Serializable]
public class DummyCorner : MonoBehaviour {

    public bool top;
    public bool left;

    float size = 0.095f;
    GUITexture texture;

    void Start()
    {
        texture = this.GetComponent<GUITexture>();

        Rect inset = texture.pixelInset;
        inset.width = inset.height = Screen.width * size;
        texture.pixelInset = inset;

        if (left)
            inset.x = 0;
        else inset.x = Screen.width - inset.width;

        // Inset y counts up from the screen bottom, so top places the square at Screen.height
        // minus its height; on a 1000-pixel-wide screen it is 95 pixels.
        if (!top)
            inset.y = 0;
        else inset.y = Screen.height - inset.height;

        texture.pixelInset = inset;
    }

    void Update()
    {
    }
}
