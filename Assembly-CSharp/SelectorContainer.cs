/*
 * Holds selector entries as children laid out in a grid and scrolls them horizontally between minX
 * and maxX with inertia. AddStructure parents each entry, places it at the next grid slot and
 * recomputes the scroll limits. ClearContainer destroys every entry and snaps back to the start.
 * Scroll clamps each move to the limits and records the move as a speed. Update keeps applying
 * that speed while decaying it, which gives the drift after a drag ends.
 */
using UnityEngine;

[System.Serializable]
public class SelectorContainer : MonoBehaviour {
    public int structureCount;
    public string layer;

    /// <summary>
    /// Local position of the first grid slot; the other slots are offsets from it.
    /// </summary>
    Vector3 firstPosition = new Vector3(0, 0, 0);
    float minX;
    float maxX;
    /// <summary>
    /// In units per second; set by Scroll and decayed in Update.
    /// </summary>
    float scrollSpeed;
    float scrollDrag = 5;
    float verticalSpacing = -3;
    float horizontalSpacing = 3;
    int columns;
    int rows = 2;
    /// <summary>
    /// Subtracted from the scroll range, so content up to this width needs no scrolling; it equals
    /// two columns at spacing 3.
    /// </summary>
    float paneWidth = 2 * 3;
    bool fillColumns = true;
    /// <summary>
    /// When true, Update skips one inertial step and clears the flag.
    /// </summary>
    bool moved = false;

    public void Awake() {
        // With positive spacing the starting x is the fixed right limit and content grows leftward
        // through minX; both limits start equal, so nothing scrolls until entries are added.
        if (horizontalSpacing > 0) {
            maxX = transform.position.x;
            minX = maxX;
        } else {
            minX = transform.position.x;
            maxX = minX;
        }
    }

    public void Update() {
        if (moved) {
            moved = false;
        } else {
            // Scroll stores this same speed back, so the motion feeds itself until the Lerp below
            // wears it down.
            Scroll(scrollSpeed * Time.deltaTime);
        }

        if (scrollSpeed != 0) {
            // At 60 fps the factor is 5/60 ≈ 0.083, so the speed loses about 8% per frame.
            scrollSpeed = Mathf.Lerp(scrollSpeed, 0, scrollDrag * Time.deltaTime);
        }
    }

    public void ClearContainer() {
        // The true argument includes inactive children, so hidden entries are removed as well.
        BotControl[] listOfBotsInContainer = GetComponentsInChildren<BotControl>(true);
        foreach (Component botControl in listOfBotsInContainer) {
            Destroy(botControl.gameObject);
        }
        structureCount = 0;
        SetScrollLimits();

        // Snaps to the new limit so the empty container sits at its start.
        transform.position = new Vector3(minX, transform.position.y, transform.position.z);
    }

    public void AddStructure(BotControl botControl) {
        // Incremented before GetNextPosition, which uses structureCount - 1 as the new entry's
        // index.
        structureCount++;
        botControl.transform.parent = transform;

        botControl.transform.localPosition = GetNextPosition();
        botControl.selectorPosition = botControl.transform.localPosition;
        botControl.inSelector = true;
        Util.SetLayerRecursively(botControl.gameObject,LayerMask.NameToLayer(layer));

        SetScrollLimits();
    }

    public void SetScrollLimits() {
        if (horizontalSpacing > 0) {
            if (fillColumns) {
                if (rows != 0) {
                    // Integer division counts full columns: with 7 entries and 2 rows, minX = maxX
                    // - 9, then + 6 gives maxX - 3; Min caps it at maxX, so a few entries give no
                    // scroll range.
                    minX = maxX - Mathf.Floor(structureCount / rows) * horizontalSpacing;
                    minX = Mathf.Min(maxX, minX + paneWidth);
                }
            } else {
                if (columns != 0) {
                    minX = maxX - Mathf.Min(structureCount, columns) * horizontalSpacing;
                } else {
                    minX = maxX - structureCount * horizontalSpacing;
                }
                minX = Mathf.Min(maxX, minX + paneWidth);
            }
        } else {
            // Non-positive spacing: minX is the fixed edge and maxX is recomputed instead.
            if (fillColumns) {
                if (rows != 0) {
                    maxX = minX + Mathf.Floor(structureCount / rows) * horizontalSpacing;
                    maxX = Mathf.Max(minX, maxX - paneWidth);
                }
            } else {
                if (columns != 0) {
                    maxX = minX - Mathf.Min(structureCount, columns) * horizontalSpacing;
                } else {
                    maxX = minX - structureCount * horizontalSpacing;
                }
                maxX = Mathf.Max(minX, maxX - paneWidth);
            }
        }
    }
    public Vector3 GetNextPosition() {
        Vector3 finalPosition = firstPosition;
        // Zero-based index of the newest entry.
        var i = structureCount - 1;
        if (fillColumns) {
            if (rows == 0) {
                finalPosition.y = finalPosition.y + i * verticalSpacing;
            } else {
                // Fills columns top to bottom: with i = 5 and 2 rows, x = 6 (column 2) and y = -3
                // (row 1).
                finalPosition.x = finalPosition.x + Mathf.Floor(i / rows) * horizontalSpacing;
                finalPosition.y = finalPosition.y + (i % rows) * verticalSpacing;
            }
        } else {
            // columns defaults to 0, so this path lays entries out in one row.
            if (columns == 0) {
                finalPosition.x = finalPosition.x + i * horizontalSpacing;
            } else {
                finalPosition.x = finalPosition.x + (i % columns) * horizontalSpacing;
                finalPosition.y = finalPosition.y + Mathf.Floor(i / columns) * verticalSpacing;
            }
        }
        return finalPosition;
    }

    public void Scroll(Vector2 position, Vector2 deltaPosition) {
        Plane plane = new Plane(-Vector3.forward, Vector3.zero);
        float distance = 0;

        distance *= 0.5f;
        Scroll(distance);
    }

    public void Scroll(float distance) {
        //remember what speed we are scrolling at for inertia
        scrollSpeed = distance / Time.deltaTime;

        // A move that would pass a limit stops exactly on the limit.
        if (distance > 0 && transform.position.x + distance > maxX) {
            transform.position = new Vector3(maxX, transform.position.y, transform.position.z);
        } else if (distance < 0 && transform.position.x + distance < minX) {
            transform.position = new Vector3(minX, transform.position.y, transform.position.z);
        } else {
            transform.position = new Vector3(transform.position.x + distance, transform.position.y, transform.position.z);
        }
    }
}
