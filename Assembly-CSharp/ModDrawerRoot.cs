/*
 * Sets up the mod drawer with three IndexFilter entries, color, texture and detail, sized by
 * paintMaterials, textureIDs and detailIDs. Each frame while open it flags StateControl as
 * painting, as texturing when the top selection is above 0, and, with color chosen, sends the
 * selected material to StateControl.paintColorMaterial. The getters read the selection back: layer
 * from the first level, position from the second, and an ID looked up by layer.
 */
using System;
using UnityEngine;
using Boo.Lang;

[System.Serializable]
public class ModDrawerRoot : DrawerRoot {

    public Material[] paintMaterials;
    public int[] textureIDs;
    public int[] detailIDs;
    
    public override void Start() {

        // attach to root gameObject

        base.Start();
        firstItems = new DrawerItem[3];

        string parentFilePath = "Drawers/Icons/Mod/";
        firstItems[0] = new IndexFilter(parentFilePath, "color", paintMaterials.Length, 0);
        firstItems[1] = new IndexFilter(parentFilePath, "texture", textureIDs.Length, 1);
        firstItems[2] = new IndexFilter(parentFilePath, "detail", detailIDs.Length, 1);
    }

    public override void Update() {

        base.Update();

        if (open) {
            StateControl.painting = true;
            if(levels.Count > 0 && levels[0].GetSelectedIndex() > 0)
                StateControl.texturing = true;
            else StateControl.texturing = false;
        }
        else {
            StateControl.painting = false;
            StateControl.texturing = false;
        }

        if (open && levels.Count > 1 && levels[0].GetSelectedIndex() == 0) {
            int subindex = levels[1].GetSelectedIndex();
            if(subindex >= 0 && subindex < paintMaterials.Length)
                StateControl.paintColorMaterial = paintMaterials[subindex];
        }
    }

    public virtual int GetSelectedID() {

        if(levels.Count > 1) {
            int baseIndex = levels[0].GetSelectedIndex();
            int index = levels[1].GetSelectedIndex();
            // Layer 0, color, has no ID, so it and any out-of-range index give 0; layer 1 with
            // index 2 returns textureIDs[2].
            if(baseIndex == 1)
                return index >= 0 && index < textureIDs.Length ? textureIDs[index] : 0;
            if(baseIndex == 2)
                return index >= 0 && index < detailIDs.Length ? detailIDs[index] : 0;
        }
        return 0;
    }

    public virtual int GetSelectedPosition() {

        if(levels.Count > 1)
            return levels[1].GetSelectedIndex();
        return -1;
    }

    public virtual int GetSelectedLayer() {

        if(levels.Count > 0)
            return levels[0].GetSelectedIndex();
        return 0;
    }
}
