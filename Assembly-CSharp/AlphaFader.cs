/*
 * Fades every mesh renderer under a GameObject by pairing each of its materials with a fade
 * material, then drives color and alpha from optional curves over Time.time. The constructor walks
 * the renderers once and records both directions of each pair in matMap by instance ID. Update
 * evaluates the curves; whenever alpha crosses ALPHA_THRESHOLD it swaps every slot to its partner,
 * then writes the color with the new alpha. Reset destroys the fade half of each pair, puts the
 * other half back where needed and empties the map, after which every update method returns early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class AlphaFader
{
    /// <summary>
    /// Receives a renderer's current material and its partner from matMap (null if unmapped); a
    /// non-null return replaces that slot, and null leaves it as it is.
    /// </summary>
    private delegate Material MaterialFunc(Material curr, Material mapped);

    /// <summary>
    /// Alpha below this needs the fade materials; at or above it the non-fade materials are shown.
    /// </summary>
    [NonSerialized]
    public static float ALPHA_THRESHOLD = 0.99f;

    public Curve alphaCurve;
    public Curve colorCurve;

    public float alpha = 1.0f;
    public Color color = Color.white;

    /// <summary>
    /// Template for fade materials; when null, each fade is a copy of the material it pairs with.
    /// </summary>
    private Material alphaMaterial;
    /// <summary>
    /// True while the renderers show the fade half of each pair.
    /// </summary>
    private bool isAlphaSet;
    private GameObject go;
    /// <summary>
    /// Maps an instance ID to its partner, non-fade to fade and fade back to non-fade, so one
    /// lookup serves swaps in either direction.
    /// </summary>
    private Dictionary<int, Material> matMap;

    public AlphaFader(GameObject target, Material alphaMat, Curve alphaCurve, Curve colorCurve)
    {
        go = target;
        this.alphaCurve = alphaCurve;
        this.colorCurve = colorCurve;
        alphaMaterial = alphaMat;
        matMap = new Dictionary<int, Material>();
        
        ForEachMaterial(Initialize);
    }

    public virtual void Update()
    {
        UpdateValues();
        UpdateMaterials();
    }

    public virtual void UpdateValues()
    {
        if (matMap.Count <= 0)
            return;
        
        float time = Time.time;
        
        if (alphaCurve != null)
            alpha = alphaCurve.V(time);

        if (colorCurve != null)
            color = colorCurve.VColor(time);
    }
    
    public virtual void UpdateMaterials()
    {
        if (matMap.Count <= 0)
            return;
        
        // Swaps only on a threshold crossing: alpha 0.5 with isAlphaSet false swaps to the fade
        // materials, and alpha 1.0 with isAlphaSet true swaps back.
        if (alpha < ALPHA_THRESHOLD != isAlphaSet)
        {
            ForEachMaterial(SwapMaterial);
            isAlphaSet = !isAlphaSet;
        }

        ForEachMaterial(SetColorAndAlpha);
    }
    
    public virtual void Reset()
    {
        if (matMap.Count <= 0)
            return;
        
        ForEachMaterial(ResetMaterial);
        isAlphaSet = false;
        matMap.Clear();
    }

    /// <summary>
    /// Forces the fade materials on or off regardless of alpha and returns the previous state so a
    /// caller can restore it.
    /// </summary>
    public virtual bool SetAlphaMat(bool alpha)
    {
        bool wasAlpha = isAlphaSet;
        if (matMap.Count > 0 && alpha != isAlphaSet) {
            ForEachMaterial(SwapMaterial);
            isAlphaSet = !isAlphaSet;
        }
        return wasAlpha;
    }

    public virtual bool IsStable()
    {
        return (alphaCurve == null || alphaCurve.Position() >= 1) &&
               (colorCurve == null || colorCurve.Position() >= 1);
    }

    private void ForEachMaterial(MaterialFunc func)
    {
        // Unity's bool conversion is also false for a destroyed GameObject.
        if (!go) return;
        
        // Update material on all in-span mesh renderers
        IEnumerator rendrIter = go.GetComponentsInChildren<MeshRenderer>(true).GetEnumerator();
        while (rendrIter.MoveNext())
        {
            MeshRenderer rendr = rendrIter.Current as MeshRenderer;
                            
            // The array is edited locally and assigned back to the renderer only when some slot
            // was replaced.
            Material[] materials = rendr.sharedMaterials;
            bool changed = false;
            for (int i = 0; i < materials.Length; ++i)
            {
                Material material = materials[i];

                Material mapped = null;
                matMap.TryGetValue(material.GetInstanceID(), out mapped);
                
                Material up = func(material, mapped);
                if (up != null)
                {
                    materials[i] = up;
                    changed = true;
                }
            }
            
            if (changed)
                rendr.materials = materials;
        }
    }

    private Material Initialize(Material curr, Material mapped)
    {
        if (!mapped)
        {
            // The fade comes from the alpha template if one is set, else from the current
            // material.
            Material fade = UnityEngine.Object.Instantiate(alphaMaterial ? alphaMaterial : curr);
            Material copy;
            // With a color curve the renderer gets its own tinted copy, so tinting leaves the
            // original untouched; without one the original itself is the non-fade half.
            if (colorCurve != null)
            {
                copy = UnityEngine.Object.Instantiate(curr);
                copy.color = colorCurve.VColor(Time.time);
            }
            else
                copy = curr;
            fade.color = copy.color;

            matMap[copy.GetInstanceID()] = fade;
            if (copy.GetInstanceID() != fade.GetInstanceID())
                matMap[fade.GetInstanceID()] = copy;

            // Only a new copy needs installing; returning null keeps the original in its slot.
            return colorCurve != null ? copy : null;
        }
        return null;
    }

    private Material SetColorAndAlpha(Material curr, Material mapped)
    {
        // Without a color curve the material keeps its own color and only alpha changes; returning
        // curr marks every renderer changed, so its materials are reassigned on each call.
        Color usecol = colorCurve != null ? color : curr.color;
        curr.color = MeshUtils.AlphaColor(usecol, alpha);
        return curr;
    }

    private Material SwapMaterial(Material curr, Material mapped)
    {
        return mapped;
    }

    private Material ResetMaterial(Material curr, Material mapped)
    {
        // While fading, the renderers hold fade materials, which are keys in the map: each is
        // destroyed and its non-fade partner is put back.
        if (isAlphaSet && matMap.ContainsKey(curr.GetInstanceID()))
        {
            UnityEngine.Object.Destroy(curr);
            return mapped;
        }
        // Otherwise the renderers hold the non-fade half, so only the fade partner is destroyed.
        if (!isAlphaSet && mapped)
            UnityEngine.Object.Destroy(mapped);

        return null;
    }
}
