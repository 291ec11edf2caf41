/*
 * Keeps a scrollable grid of model thumbnails as child GUITexture objects, tracked in three
 * parallel lists (textures, model IDs, dirty flags) that share one index per model. Loading,
 * adding or copying inserts into all three lists; UpdatePositions then lays out every entry
 * through GetPosition, and SetScrollLimits recomputes how far the grid may scroll. Scroll and Move
 * shift containerPosition, which UpdateCameraPosition turns into the transform's x position.
 * Images are read and written as PNG files under the persistent data path, and UpdateThumbnail
 * refreshes an entry after the frame has rendered, passing its dirty flag and save path to
 * ThumbnailCamera.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

[Serializable]
public class ThumbnailContainer : MonoBehaviour
{
    /// <summary>
    /// Margins are fractions of the screen width; GetPosition multiplies topMargin by the width,
    /// not the height.
    /// </summary>
    private float topMargin = 0.15f, bottomMargin = 0.2f, leftMargin = 0.1f, rightMargin = 0.3f;

    /// <summary>
    /// Gaps between thumbnails as fractions of screen width; both are zero, so entries touch.
    /// </summary>
    private float verticalPadding = 0, horizontalPadding = 0;

    public Texture2D defaultThumbnail;
    private int thumbnailCount = 10;
    /// <summary>
    /// Side of each square thumbnail as a fraction of screen width: 0.25 on a 1000-pixel-wide
    /// screen gives 250 pixels.
    /// </summary>
    private float thumbnailSize = 0.25f;
    private int rows = 2;
    private int columns = 0;
    /// <summary>
    /// True fills the rows of one column before starting the next, so with rows 2 indexes 0 and 1
    /// share column 0; false lays entries out row by row, columns per row.
    /// </summary>
    private bool fillColumns = true;
    /// <summary>
    /// Index i in thumbnails, modelIDs and dirtyFlags describes the same model, so every insert or
    /// removal must touch all three lists.
    /// </summary>
    private List<GUITexture> thumbnails = new List<GUITexture>();
    public List<string> modelIDs = new List<string>();
    private List<bool> dirtyFlags = new List<bool>();

    private string thumbnailPath = "Thumbnails";
    private string creationThumbnailPrefix = "creation";
    private int thumbnailPNGSize = 512;

    /// <summary>
    /// minX and maxX bound scrollPosition in screen-width units; maxX is not written in this class,
    /// so it stays zero. containerPosition also takes Move offsets, while scrollPosition tracks
    /// only drag scrolling.
    /// </summary>
    private float minX, maxX, containerPosition = 0, scrollPosition = 0;

    private string activeLayer = "SelectorGUI";
    private string inactiveLayer = "Ignore";
    private bool isActive = true;

    public SelectorCamera selectorCamera;

    public Texture2D[] references;

    public Skybox skybox;

    public void Start()
    {

        // Shifts the container one unit left; scrollPosition is untouched, so the scroll limits
        // still apply from zero.
        Move(-1);
    }

    public void UpdateCameraPosition()
    {
        transform.position = new Vector3(containerPosition / selectorCamera.GetWidth(), transform.position.y, transform.position.z);
    }

    public void LoadThumbnails(List<int> modelIDList, bool loadFromResources)
    {
        // Integer IDs become their decimal strings, so they match string IDs with the same digits.
        foreach (int idInt in modelIDList)
        {
            LoadThumbnail(idInt.ToString(), loadFromResources);
        }
    }

    public void LoadThumbnails(List<string> modelIDList, bool loadFromResources)
    {
        foreach (string id in modelIDList)
        {
            LoadThumbnail(id, loadFromResources);
        }
    }

    public void LoadThumbnails(List<string> modelIDList)
    {
        LoadThumbnails(modelIDList, false);
    }

    public int LoadThumbnail(string modelID, bool loadFromResources)
    {
        Texture2D thumbnail = ThumbnailLoader.GetThumbnail(modelID, loadFromResources);

        return AddThumbnail(thumbnail, modelID);
    }

    public int LoadThumbnail(string modelID)
    {
        return LoadThumbnail(modelID, false);
    }

    public void NewThumbnail(string modelID, int index)
    {
        string savePath = Path.Combine(Application.persistentDataPath, thumbnailPath);
        savePath = Path.Combine(savePath, creationThumbnailPrefix + modelID + ".png");

        // The placeholder image is written to disk as creation plus the ID, then inserted at the
        // given index, where -1 appends.
        Util.SaveImage(StateControl.emptyThumbnail, savePath);

        AddThumbnail(StateControl.emptyThumbnail, modelID, index);
    }

    // Copy one thumnbail to another;
    public void CopyThumbnail(string modelID, int index, string copyID)
    {
        // copyID must be present: an unknown ID gives index -1 and the list indexer throws.
        Texture texture = thumbnails[GetIndex(copyID)].texture;
        AddThumbnail((Texture2D)texture, modelID, index);

        string savePath = Path.Combine(Application.persistentDataPath, thumbnailPath);
        savePath = Path.Combine(savePath, creationThumbnailPrefix + modelID + ".png");

        Util.SaveImage((Texture2D)texture, savePath);
    }

    public int AddThumbnail(Texture2D texture, string modelID, int index)
    {
        if (index == -1)
            index = thumbnails.Count;

        GameObject obj = new GameObject("thumbnail");
        // The child takes the container's layer, so MakeActive and MakeInactive move it along with
        // the container.
        obj.layer = gameObject.layer;

        // Container Size/Position
        obj.transform.localScale = Vector3.zero;
        obj.transform.parent = transform;
        // With zero scale and zero local position, the GUITexture's on-screen rect comes from
        // pixelInset alone.
        obj.transform.localPosition = Vector3.zero;

        thumbnails.Insert(index, obj.AddComponent<GUITexture>());

        GUITexture thumbnail = thumbnails[index];

        thumbnail.texture = texture;
        float size = thumbnailSize * Util.screen.width;
        thumbnail.pixelInset = new Rect(thumbnail.pixelInset.x, thumbnail.pixelInset.y, size, size);

        // Setting x and y in two steps ends with the rect (x, y, size, size) taken from
        // GetPosition.
        Vector2 position = GetPosition(index);

        float px = position.x;
        thumbnail.pixelInset = new Rect(px,
            thumbnail.pixelInset.y,
            thumbnail.pixelInset.width,
            thumbnail.pixelInset.height);
        float py = position.y;
        thumbnail.pixelInset = new Rect(thumbnail.pixelInset.x,
            py,
            thumbnail.pixelInset.width,
            thumbnail.pixelInset.height);

        modelIDs.Insert(index, modelID);

        dirtyFlags.Insert(index, false);

        // Those after an inserted one move on one slot.
        UpdatePositions();

        // Recomputes minX from the new count so the grid can scroll far enough to show its last
        // column.
        SetScrollLimits();

        return index;
    }

    public int AddThumbnail(Texture2D texture, string modelID)
    {
        return AddThumbnail(texture, modelID, -1);
    }

    public IEnumerator UpdateThumbnail(string modelID, bool includeEnvironment, bool forceSave)
    {
        int index = GetIndex(modelID);

        string savePath = Path.Combine(Application.persistentDataPath, thumbnailPath);
        savePath = Path.Combine(savePath, creationThumbnailPrefix + modelID + ".png");

        // Waits until the frame has finished rendering before a new texture is requested from
        // ThumbnailCamera.
        yield return new WaitForEndOfFrame();

        // The skybox material is passed only when the active bot's environment is on and the
        // caller asks for it.
        Material skybox = (StateControl.activeBotControl.environmentActive && includeEnvironment) ? this.skybox.material : null;
        GUITexture thumbnail = thumbnails[index];

        // dirty is true if MarkThumbnailDirty set the flag or forceSave is given; the flag is
        // cleared after the new texture is assigned.
        bool dirty = dirtyFlags[index];
        if (!dirty)
        {
            dirty = forceSave;
        }

        thumbnail.texture = ThumbnailCamera.GetThumbnail(dirty, savePath, skybox);
        dirtyFlags[index] = false;

        yield return null;
    }

    public void UpdateThumbnail(string modelID, bool includeEnvironment)
    {
        StartCoroutine(UpdateThumbnail(modelID, includeEnvironment, false));
    }

    public void UpdateThumbnail(string modelID, Texture2D texture)
    {
        int index = GetIndex(modelID);
        thumbnails[index].texture = texture;
        // A texture supplied directly counts as current, so the dirty flag is cleared.
        dirtyFlags[index] = false;
    }

    public void RemoveThumbnail(string modelID)
    {
        int index = GetIndex(modelID);
        // Unknown IDs are ignored; unlike DeleteThumbnail, no file is removed.
        if (index != -1)
        {
            GameObject obj = thumbnails[index].gameObject;

            thumbnails.RemoveAt(index);
            modelIDs.RemoveAt(index);
            dirtyFlags.RemoveAt(index);

            Destroy(obj);
        }
    }

    public void MarkThumbnailDirty(string modelID)
    {
        int index = GetIndex(modelID);
        dirtyFlags[index] = true;
    }

    public int GetIndex(string modelID)
    {
        // Returns -1 when absent; with duplicate IDs the first match wins.
        return modelIDs.IndexOf(modelID);
    }

    public void SetActiveStructure(string modelID)
    {
        int index = GetIndex(modelID);
        GUITexture thumbnail = thumbnails[index];

        bool dirty = dirtyFlags[index];
    }

    // Recalculates the positions of the thumbnails.
    public void UpdatePositions()
    {
        // Each entry is laid out again, because an insertion shifts the index, and so the slot, of
        // every entry after it.
        for (int i = 0; i < thumbnails.Count; i++)
        {
            Vector2 position = GetPosition(i);

            float px = position.x;
            thumbnails[i].pixelInset = new Rect(px,
                thumbnails[i].pixelInset.y,
                thumbnails[i].pixelInset.width,
                thumbnails[i].pixelInset.height);
            float py = position.y;
            thumbnails[i].pixelInset = new Rect(thumbnails[i].pixelInset.x,
                py,
                thumbnails[i].pixelInset.width,
                thumbnails[i].pixelInset.height);
        }
    }

    //Find the screen position given a index.
    public Vector2 GetPosition(int index)
    {
        // Example on a 1000x800 screen with size 250 and zero padding: the origin is (100, 400);
        // with rows 2, index 3 is column 3/2 = 1 and row 3%2 = 1, giving (350, 150). y falls for
        // lower rows because pixelInset y counts up from the screen bottom.
        float size = thumbnailSize * (Util.screen.width);
        Vector2 position = new Vector2(Util.screen.width * leftMargin, Util.screen.height - topMargin * Util.screen.width - size);


        // With fillColumns, rows 0 gives one downward column; without it, columns 0 gives one row
        // to the right.
        if (fillColumns)
            if (rows == 0)
                position.y -= (index * size + (index) * verticalPadding * Util.screen.width);
            else
            {
                // Integer division already rounds down, so Floor leaves the column number
                // unchanged.
                position.x += (Mathf.Floor(index / rows) * size + Mathf.Floor(index / rows) * horizontalPadding * Util.screen.width);
                position.y -= ((index % rows) * size + (index % rows) * verticalPadding * Util.screen.width);
            }
        else
        if (columns == 0)
            position.x += (index * size + (index) * horizontalPadding * Util.screen.width);
        else
        {
            position.x += ((index % columns) * size + (index % columns) * horizontalPadding * Util.screen.width);
            position.y -= (Mathf.Floor(index / columns) * size + Mathf.Floor(index / columns) * verticalPadding * Util.screen.width);
        }

        return position;
    }

    public string ModelAtPosition(Vector2 position, Camera camera)
    {
        for (int i = 0; i < thumbnails.Count; i++)
        {
            // The first hit in list order wins; an empty string means no thumbnail was touched.
            if (thumbnails[i].HitTest((Vector3)position, camera))
            {
                return modelIDs[i];
            }
        }


        return string.Empty;
    }

    public void Move(float delta)
    {
        containerPosition += delta;
    }

    public void Scroll(Vector2 deltaPosition)
    {
        // Pixels become screen-width units: a -300 pixel drag on a 1000-pixel screen is -0.3.
        float xDelta = deltaPosition.x / Util.screen.width;

        // Clamps so scrollPosition stays within [minX, maxX]: from 0 with minX -0.25, a -0.3 step
        // is cut to -0.25.
        if (scrollPosition + xDelta < minX) xDelta = minX - scrollPosition;
        if (scrollPosition + xDelta > maxX) xDelta = maxX - scrollPosition;

        containerPosition += xDelta;
        scrollPosition += xDelta;
    }

    public void SetScrollLimits()
    {
        minX = maxX;

        if (rows != 0)
        {
            // Example: 7 entries over 2 rows need ceil(3.5) = 4 columns, a grid width of 4 × 0.25
            // = 1.0.
            int numColumns = Mathf.CeilToInt((float)thumbnails.Count / (float)rows);
            minX -= (numColumns * thumbnailSize * Util.screen.width + numColumns * horizontalPadding * Util.screen.width) / Util.screen.width;
        }
        else if (columns != 0)
        {
            int numColumns = Mathf.Min(thumbnails.Count, columns);
            minX -= (numColumns * thumbnailSize * Util.screen.width + numColumns * horizontalPadding * Util.screen.width) / Util.screen.width;
        }

        // Up to 0.75 screen widths of grid need no scrolling: width 1.0 gives minX -0.25, and 0.75
        // or less gives minX equal to maxX.
        minX = Mathf.Min(maxX, minX + 0.75f);
    }

    public void MakeActive()
    {
        // The isActive guard avoids walking the hierarchy again when the layer already matches.
        if (isActive == false)
        {
            Util.SetLayerRecursively(gameObject, LayerMask.NameToLayer(activeLayer));
            isActive = true;
        }
    }

    public void MakeInactive()
    {
        if (isActive == true)
        {
            Util.SetLayerRecursively(gameObject, LayerMask.NameToLayer(inactiveLayer));
            isActive = false;
        }
    }

    public Texture2D GetTexture(string modelID)
    {
        return (Texture2D)thumbnails[GetIndex(modelID)].texture;
    }

    public Texture2D GetReference(int modelID)
    {
        // The int is an index into the references array.
        return references[modelID];
    }

    public List<Texture2D> GetThumbnails()
    {
        List<Texture2D> returnThumbnails = new List<Texture2D>();

        foreach (GUITexture thumbnail in thumbnails)
        {
            returnThumbnails.Add((Texture2D)thumbnail.texture);
        }

        return returnThumbnails;
    }

    public List<string> GetModelIDs()
    {
        // Returns a copy, so callers cannot alter the parallel lists through it.
        return new List<string>(modelIDs);
    }

    public void ClearThumbnails(bool blueprint)
    {
        // Each call removes index 0, so the loop ends once every entry and its PNG file are gone.
        while (thumbnails.Count > 0)
        {
            DeleteThumbnail(modelIDs[0], blueprint);
        }
    }

    /// <summary>
    /// Deletes the thumbnail. Sorting is not necessary here. 
    /// Remove from list without sorting.
    /// </summary>
    /// <param name="modelID">Model I.</param>
    /// <param name="blueprint">If set to <c>true</c> blueprint.</param>
    public void DeleteThumbnail(string modelID, bool blueprint)
    {
        string savePath = Path.Combine(Application.persistentDataPath, thumbnailPath);
        // Blueprint files have no creation prefix: ID 12 gives 12.png instead of creation12.png.
        if (blueprint)
            savePath = Path.Combine(savePath, modelID + ".png");
        else
            savePath = Path.Combine(savePath, creationThumbnailPrefix + modelID + ".png");

        // File.Delete does nothing for a missing file, but the ID must still be in the list,
        // because indexing with -1 below throws.
        File.Delete(savePath);

        int index = GetIndex(modelID);
        GameObject obj = thumbnails[index].gameObject;
        thumbnails.RemoveAt(index);
        modelIDs.RemoveAt(index);
        dirtyFlags.RemoveAt(index);

        Destroy(obj);

        UpdatePositions();

    }
}
