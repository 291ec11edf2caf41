/*
 * Animates two walls of gridSize × gridSize tiles that fly between a spread-out unbuilt layout and
 * a built layout, while the object zooms along z. Start creates the tiles for both walls and sets
 * the timer to its end value so nothing animates yet. Build and UnBuild start a Fly coroutine per
 * tile with a random delay, flip isBuilt and restart buildTimer. Update advances the timer and
 * moves the object, and when the timer runs out it hides every tile and places the two back panels
 * where the walls end up.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SelectorGridAnim : MonoBehaviour {
    /// <summary>
    /// Prefab that must carry a GridTile component.
    /// </summary>
    public GameObject tileObject;
    public int gridSize;
    public float tileSize;
    public float animOffset;
    public float animLength;
    public float startWait;
    public float zoom;

    /// <summary>
    /// Position taken at Start; the z zoom is measured from it.
    /// </summary>
    Vector3 outPosition;
    public GameObject[] backs;
    public Transform gridLight;
    Vector3 gridLightOffset = Vector3.zero;

    List<GridTile> tiles = new List<GridTile>();
    bool isBuilt;
    /// <summary>
    /// Counts up from 0 after Build or UnBuild; reaching animLength + startWait ends the
    /// transition.
    /// </summary>
    float buildTimer;


    public void Start() {
        // Wall 0 lies on the +x side and wall 1 on the -x side; both have their back toward
        // +forward.
        for (int i = 0; i < 2; i++) {
            var wallDirection = new Vector3();
            var upDirection = new Vector3();
            var rightDirection = new Vector3();
            var backDirection = new Vector3();

            switch (i) {
                case 0:
                    wallDirection = Vector3.right;
                    upDirection = Vector3.up;
                    rightDirection = -Vector3.forward;
                    backDirection = Vector3.forward;
                    break;
                case 1:
                    wallDirection = -Vector3.right;
                    upDirection = Vector3.up;
                    rightDirection = Vector3.forward;
                    backDirection = Vector3.forward;
                    break;
                default:
                    break;
            }

            AddTile(wallDirection, upDirection, rightDirection, backDirection);
        }

        // Starting at the end value gives z = outPosition.z with no transition.
        buildTimer = animLength + startWait;

        outPosition = transform.position;
    }

    public void Update() {
        if (buildTimer < animLength + startWait) {
            buildTimer += Time.deltaTime;
            // With gridSize 4 and tileSize 1, the unbuilt panels go 4 units to each side and 2
            // forward, facing forward; the built panels go 2 units to each side, facing sideways.
            if (buildTimer >= animLength + startWait) {
                if (isBuilt == false) {
                    TilesOff();

                    var size = gridSize;
                    backs[0].transform.position =
                        transform.position + Vector3.right * size * tileSize
                        + Vector3.forward * size * tileSize / 2;
                    backs[0].transform.rotation = Quaternion.FromToRotation(Vector3.up, Vector3.forward);

                    backs[1].transform.position =
                        transform.position - Vector3.right * size * tileSize
                        + Vector3.forward * size * tileSize / 2;
                    backs[1].transform.rotation = Quaternion.FromToRotation(Vector3.up, Vector3.forward);

                    ShowBacks();
                } else {
                    TilesOff();

                    var size = gridSize;
                    backs[0].transform.position =
                        transform.position + Vector3.right * size * tileSize / 2;
                    backs[0].transform.rotation = Quaternion.FromToRotation(Vector3.up, Vector3.right);

                    backs[1].transform.position =
                        transform.position - Vector3.right * size * tileSize / 2;
                    backs[1].transform.rotation = Quaternion.FromToRotation(Vector3.up, Vector3.right);
                    ShowBacks();
                }
            }
        }


        if (isBuilt == false) {
            // Unbuilt: z goes from outPosition.z - zoom back to outPosition.z; built: from
            // outPosition.z to outPosition.z - zoom. With zoom 10 and a total of 2 s, at 1 s
            // either is 5 back.
            var x = outPosition.z - (zoom - zoom * buildTimer / (animLength + startWait));
            transform.position = new Vector3(transform.position.x, transform.position.y, x);
        } else {
            var x = outPosition.z - (zoom * buildTimer / (animLength + startWait));
            transform.position = new Vector3(transform.position.x, transform.position.y, x);
        }

        // The light follows only in selector mode.
        if (StateControl.mode == Modes.SELECTOR) gridLight.position = transform.position + gridLightOffset;
    }

    public void AddTile(Vector3 wallDirection, Vector3 upDirection, Vector3 rightDirection, Vector3 backDirection) {
        var originOffset = gridSize * tileSize / 2;
        var wallOrigin = transform.position + wallDirection * originOffset;
        var unbuiltOrigin = wallOrigin + wallDirection * gridSize * tileSize / 2 + backDirection * gridSize * tileSize / 2;
        // With gridSize 4, tileSize 1 and wallDirection right, builtOrigin = wallOrigin + 1.5
        // forward - 1.5 up, the centre of the first cell; the columns then step backward to 0.5,
        // -0.5 and -1.5.
        var builtOrigin = wallOrigin - -backDirection * gridSize * tileSize / 2 - upDirection * gridSize * tileSize / 2 + upDirection * tileSize / 2 + -backDirection * tileSize / 2;
        var unbuiltTileOrigin = unbuiltOrigin - wallDirection * gridSize * tileSize / 2 - upDirection * gridSize * tileSize / 2 + upDirection * tileSize / 2 + wallDirection * tileSize / 2;

        // For both walls' inputs this works out to wallDirection, so unbuilt tiles lie in a row
        // running outward from the wall.
        var backUp = Vector3.Cross(rightDirection, upDirection).normalized;

        for (int i = 0; i < gridSize; i++) {
            for (int j = 0; j < gridSize; j++) {
                var tile = (GridTile)Instantiate(tileObject).GetComponent(typeof(GridTile));
                tile.transform.parent = transform;

                // Tiles are children of this transform, so dividing by its scale gives a world
                // size of tileSize.
                var sx = tileSize / transform.localScale.x;
                var s = tile.transform.localScale;
                s.x = sx;
                tile.transform.localScale = s;
                var sy = tileSize / transform.localScale.y;
                s = tile.transform.localScale;
                s.y = sy;
                tile.transform.localScale = s;
                var sz = tileSize / transform.localScale.z;
                s = tile.transform.localScale;
                s.z = sz;
                tile.transform.localScale = s;

                // Stored in local space so the targets move with the object as it zooms.
                tile.builtPosition = transform.InverseTransformPoint(builtOrigin + -backDirection * j * tileSize);
                tile.unBuiltPosition = transform.InverseTransformPoint(unbuiltTileOrigin + backUp * j * tileSize);
                // Takes x from the unbuilt position and y and z from the built one.
                tile.ctrlPosition = new Vector3(tile.unBuiltPosition.x, tile.builtPosition.y, tile.builtPosition.z);

                tile.transform.localPosition = tile.unBuiltPosition;

                tile.unBuiltRotation = tile.transform.localRotation;
                // The built rotation turns the tile's forward toward the wall direction.
                tile.builtRotation = Quaternion.FromToRotation(Vector3.forward, wallDirection);

                tiles.Add(tile);
            }

            // Stepping up once per outer pass makes i the row and j the column.
            builtOrigin += upDirection * tileSize;
            unbuiltTileOrigin += upDirection * tileSize;
        }
    }

    public void Build() {
        // Calling it again while built does nothing.
        if (isBuilt == true) {
            return;
        }
        HideBacks();
        foreach (GridTile tile in tiles) {
            // Delays lie between 0 and startWait; Update waits the same animLength + startWait
            // before putting the back panels in.
            StartCoroutine(tile.Fly(true, startWait * Random.value, animLength, null));
        }
        isBuilt = true;
        buildTimer = 0;
    }

    public void UnBuild() {
        if (isBuilt == false) {
            return;
        }
        HideBacks();
        foreach (GridTile tile in tiles) {
            // The callback ignores its argument and shows the back panels; Update also shows them
            // when the timer runs out.
            StartCoroutine(tile.Fly(false, startWait * Random.value, animLength, new SettingsPane.StringCallback(arg => ShowBacks())));
        }
        isBuilt = false;
        buildTimer = 0;
    }

    public void TilesOff() {
        foreach (GridTile tile in tiles) {
            tile.gameObject.SetActive(false);
        }
    }

    public void HideBacks() {
        foreach (GameObject backPanel in backs) {
            backPanel.SetActive(false);
        }
    }
    public void ShowBacks() {
        foreach (GameObject backPanel in backs) {
            backPanel.SetActive(true);
        }
    }
}
