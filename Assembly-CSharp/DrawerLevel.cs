/*
 * One ring of a circular item selector. It draws a translucent ring mesh, lays its items out along
 * an arc in screen space every frame, and animates opening, closing and item shrinking with
 * interpolation curves. It also scrolls the items with a finger drag, with momentum and a
 * rubber-band pull at the ends, and keeps the selection rules between items. Call Init before
 * SetSize, because SetSize reads the materials Init creates. Call SetSize before SetItemScale,
 * because the item step angle uses radius and width, and that step in turn feeds the scroll limits
 * set in SetArc and SetItems.
 */
using UnityEngine;
using System;
using System.Linq;

[Serializable]
public class DrawerLevel : MonoBehaviour
{
    public		DrawerRoot		root;
    private		Texture2D		background;
    private		DrawerItem[]	items;
    /// <summary>
    /// Set in Select to the item that was unselected to make room for another, so
    /// SelectLastSelected can restore it.
    /// </summary>
    public		DrawerItem	lastSelectedItem;
    public		bool			open;
    public		bool			flagOpen;
    public		bool			shrunk;
    public		bool			transitioning;

    public		float			arcStart;
    public		float			arcPosition;
    public		float			arc;
    public		float			itemSpacing;
    /// <summary>
    /// Degrees between neighbouring items, derived from itemSpacing in SetItemScale.
    /// </summary>
    private		float			itemArc;
    /// <summary>
    /// The step actually used for layout. It is recomputed each Update and stretched when the items
    /// do not fill the arc.
    /// </summary>
    private		float			actualItemArc;
    public		float			radius;
    public		float			width;
    public		float			itemScale;

    /// <summary>
    /// 0 is closed and 1 is fully open. It scales the transform, the item size and the fade.
    /// </summary>
    public		float			openValue;
    private		float			shrinkValue = 1;
    /// <summary>
    /// The last open and shrink values are compared in Update so that one more layout pass runs on
    /// the frame a value changes, even when it has just reached 0.
    /// </summary>
    private		float			lastOpenValue;
    private		float			lastShrinkValue;
    public		LinearInterpol	openCurve;
    private		LinearInterpol	shrinkCurve;

    /// <summary>
    /// -1 means no finger owns this level. Touch and End claim and release it.
    /// </summary>
    private		int				fingerId = -1;
    private		DrawerItem		touchedItem;

    /// <summary>
    /// Scroll limits for arcPosition, recomputed by SetArc and SetItems.
    /// </summary>
    private		float			minArcPosition;
    private		float			maxArcPosition;
    /// <summary>
    /// Per-frame multiplier applied to the coasting velocity.
    /// </summary>
    private		float			drag = 0.8f;
    private		float			velocity;

    private		Material[]		materials;

    /// <summary>
    /// Used both for the ring texture gradient and to place items at the middle of the solid part
    /// of the band.
    /// </summary>
    private		float			textureSolidDistance = 0.98f;
    private		GUITexture		hiliteAbove;
    private		GUITexture		hiliteBelow;
    /// <summary>
    /// Makes sure the highlight indicators are created only once, on the first highlighted item.
    /// </summary>
    private		bool			hiliteSet;


    public 		bool			fadeLevelIn;

    [NonSerialized]
    public		static		Color	HILITTE_TEX_GLOW_COLOR = new Color(0.06f, 0.32f, 0.50f);

    [NonSerialized]
    public      static		Texture2D	levelTexture;

    /// <summary>
    /// Builds the shared texture lazily, then gives this instance its own material using it. The
    /// materials array has one slot.
    /// </summary>
    public virtual void Init()
    {
        if(levelTexture == null)
        {
            levelTexture = ProceduralTexGen.Initialize(256, 256);
            ProceduralTexGen.Fill(levelTexture, new Color(1, 1, 1, 0.8f));
            ProceduralTexGen.CylindricalShadowGradient(levelTexture, ProceduralTexGen.MulA, textureSolidDistance);
            ProceduralTexGen.Finalize(levelTexture);
        }

        Material mat = new Material(Shader.Find("Unlit/Transparent"));
        Color matClr = new Color(1, 1, 1, 0.6f);
        mat.SetTexture("_MainTex", levelTexture);
        mat.SetColor("_Color", matClr);

        materials = new Material[1];
        for(int i = 0; i < materials.Length; i++)
            materials[i] = mat;
    }

    /// <summary>
    /// A non-empty name destroys the existing indicator of that side. New indicators are created
    /// only when both sides are empty. When either creation fails, the method calls itself with
    /// nulls.
    /// </summary>
    public virtual void SetHighlightIndicator(string texFileAbove, string texFileBelow)
    {
        if(!String.IsNullOrEmpty(texFileAbove) && hiliteAbove)	{ GameObject.Destroy(hiliteAbove.gameObject); hiliteAbove = null; }
        if(!String.IsNullOrEmpty(texFileBelow) && hiliteBelow)	{ GameObject.Destroy(hiliteBelow.gameObject); hiliteBelow = null; }

        if(!String.IsNullOrEmpty(texFileAbove) && !hiliteAbove && !hiliteBelow)
        {
            hiliteAbove = Util.CreateGUITexture(texFileAbove, "hiliteAbove");
            hiliteBelow	= Util.CreateGUITexture(texFileBelow, "hiliteBelow");
            if(hiliteAbove && hiliteBelow)
            {
                hiliteAbove.gameObject.layer = LayerMask.NameToLayer("DrawerLayers");
                hiliteBelow.gameObject.layer = LayerMask.NameToLayer("DrawerLayers");
            }
            else
                SetHighlightIndicator(null, null);
        }
    }

    /// <summary>
    /// Runs three phases each frame: advance the open and shrink curves, lay out the ring and its
    /// items, then apply drag momentum and spring back into the scroll limits.
    /// </summary>
    public virtual void Update()
    {
        if(openCurve != null)
        {
            // A finished curve leaves its final value behind. The transitioning flag is cleared
            // only when the shrink curve is also done.
            if(openCurve.Position() >= 1)
            {
                openValue = openCurve.V();
                openCurve = null;
                if(shrinkCurve == null)
                    transitioning = false;
                // Fully closing releases the items and sets shrinkValue to 0, so the next Open
                // grows new items from nothing through UnShrinkItems.
                if(openValue <= 0)
                {
                    ClearItems();
                    shrinkValue = 0;
                }
            }
            else if(open && root.IsOpeningToMax())
                openValue *= openCurve.V();
            else
                openValue = openCurve.V();
        }

        if(shrinkCurve != null)
        {
            shrinkValue = shrinkCurve.V();
            if(shrinkCurve.Position() >= 1)
            {
                shrinkCurve = null;
                if(openCurve == null)
                    transitioning = false;
            }
        }

        // Layout runs while the ring is visible, on the frame a value changes, or while the items
        // coast after a release.
        if((openValue > 0 || lastOpenValue != openValue || lastShrinkValue != shrinkValue || (fingerId == -1 && velocity != 0)))
        {
            float diameter = this.radius * 2;
            float thickness = this.width * 2 * openValue;

            Vector3 scale = Vector3.zero;
            // Scale equals openValue on every axis.
            transform.localScale = scale + (Vector3.one - scale) * openValue;

            Vector3 levelCenter = Vector3.zero;
            Vector3 levelCenter2 = Vector3.zero;
            int itemSize = 0;
            bool visibleAbove = false;
            bool visibleBelow = false;

            if(items != null && items.Length > 0)
            {
                // The middle of the band straight above the centre, pulled in by openValue, then
                // projected to the screen. levelCenter2 is the ring centre on the screen.
                levelCenter = transform.position + Vector3.up * (this.radius + this.width * textureSolidDistance / 2) * openValue;
                levelCenter = StateControl.editorCamera.WorldToScreenPoint(levelCenter);

                levelCenter2 = StateControl.editorCamera.WorldToScreenPoint(transform.position);

                Vector3 itemCenter = Util.RotateVectorAroundPoint(levelCenter, levelCenter2, arcPosition, -Vector3.forward);

                // Orders the bounds when arc is negative. For example, arcStart 90 and arc -60
                // give a start of 30 and an end of 90.
                float arcStart = this.arc <= 0 ? this.arcStart + this.arc : this.arcStart;
                float arcEnd = this.arc <= 0 ? this.arcStart : this.arcStart + this.arc;

                // Pixel size of an item. Each factor is floored at 0.05 before multiplying.
                itemSize = (int)(Util.WorldToScreenDist(this.width * itemScale, transform.position.z) * Mathf.Max(shrinkValue, 0.05f) * Mathf.Max(openValue, 0.05f));

                const float MAX_ALPHA = 0.8f;

                float alpha = MAX_ALPHA;
                if(fadeLevelIn) // this fading causes some weird color selctor alpha blending
                {
                    // Alpha stays 0 until openValue passes 75% of the target, then ramps to 1 at
                    // the target. For a target of 1 and openValue 0.875: 0.125 / 0.25 = 0.5.
                    float fadeDistance = 0.75f * root.GetTargetValue();
                    alpha = Mathf.Max(openValue - fadeDistance, 0.0f);
                    alpha /= root.GetTargetValue() - fadeDistance;
                }

                // Only the ring material is capped at 0.8. Items receive the uncapped alpha.
                float clrAlpha = Mathf.Min(alpha, MAX_ALPHA);
                Color levelClr = this.GetComponent<Renderer>().material.color;
                levelClr.a = clrAlpha;
                this.GetComponent<Renderer>().material.color = levelClr;

                actualItemArc = itemArc;
                // Spreads the items evenly when they would cover less than the arc. For example, 3
                // items at 20° in a 90° arc become 30° apart.
                if(Mathf.Abs(items.Length * itemArc) < Mathf.Abs(arc)) // fit items to circle perfectly
                    actualItemArc = arc / items.Length;

                // The first item sits half a step past arcPosition, so each item is centred in its
                // slot.
                Vector3 itemPosition = Util.RotateVectorAroundPoint(itemCenter, levelCenter2, actualItemArc / 2, -Vector3.forward);
                float itemAngle = actualItemArc / 2;

                if(items != null)
                {
                    foreach(DrawerItem item in items)
                    {
                        item.SetPosition((int)(itemPosition.x - itemSize * 0.5f), (int)(itemPosition.y - itemSize * 0.5f), itemSize, itemSize, levelCenter2);
                        item.SetAlpha(alpha);

                        // Absolute step size. This local shadows the field.
                        float itemArc = this.actualItemArc < 0 ? -this.actualItemArc : this.actualItemArc;
                        // An item is hidden only when its angle lies more than one step outside
                        // the arc, so one partly visible item stays shown at each edge.
                        bool aboveArcStart = this.arcPosition + itemAngle < arcStart - itemArc;
                        bool belowArcEnd = this.arcPosition + itemAngle > arcEnd + itemArc;
                        if(aboveArcStart || belowArcEnd)
                        {
                            item.Hide();
                            item.outOfArc = true;
                        }
                        else
                        {
                            item.Show();
                            item.outOfArc = false;
                        }

                        if(item.IsHighlighted())
                        {
                            // A highlighted item within 13° of an edge, or beyond it, turns on
                            // that side's indicator.
                            bool belowSoon = (this.arcPosition + itemAngle < arcStart - itemArc + 13.0f);
                            bool aboveSoon = (this.arcPosition + itemAngle > arcEnd + itemArc - 13.0f);

                            if(belowSoon)
                                visibleBelow = true;
                            if(aboveSoon)
                                visibleAbove = true;

                            if(!hiliteSet)
                            {
                                // setting hilite textures does too good enough displaying them only when they are needed
                                SetHighlightIndicator("ArcGradientSide", "ArcGradientBottom");
                                hiliteSet = true;
                            }
                        }
                        // Moves to the next slot, both on screen and in angle.
                        itemPosition = Util.RotateVectorAroundPoint(itemPosition, levelCenter2, this.actualItemArc, -Vector3.forward);
                        itemAngle += actualItemArc;
                    }
                }
            }

            // Places an indicator square 4.4 item sizes wide at the given angle around the centre.
            // At -90 it is centred horizontally and hangs below the point. At -180 it is centred
            // vertically and extends to the left. Any other angle leaves pixelInset unchanged.
            System.Action<GUITexture, bool, float> SetHilitePosition = delegate(GUITexture hilite, bool visible, float angle)
            {
                if(!hilite)
                    return;
                if(visible)
                {
                    Vector3 hiliteCenter = Util.RotateVectorAroundPoint(levelCenter, levelCenter2, angle, -Vector3.forward);

                    float textureSize = itemSize * 4.4f;

                    if(angle == -90) hilite.pixelInset = new Rect(hiliteCenter.x - itemSize * 2.2f, hiliteCenter.y - textureSize, textureSize, textureSize); // top
                    if(angle == -180) hilite.pixelInset = new Rect(hiliteCenter.x - textureSize, hiliteCenter.y - itemSize * 2.2f, textureSize, textureSize); // bottom

                    hilite.gameObject.SetActive(true);
                    // The cosine term swings between -0.5 and 0.5 with a period of 2 /
                    // HILITE_GLOW_SPEED seconds. It is then mapped above the base alpha.
                    float glow = Mathf.Cos((Mathf.PI) + Time.time * Mathf.PI * DrawerItem.HILITE_GLOW_SPEED) * 0.5f; // multiplier to change lowest glow amount
                    float clrAlpha = DrawerItem.HILITTE_GLOW_BASE + (glow * (1.0f - DrawerItem.HILITTE_GLOW_BASE));
                    hilite.color = DrawerLevel.HILITTE_TEX_GLOW_COLOR;
                    Color clr = hilite.color;
                    clr.a = clrAlpha;
                    hilite.color = clr;
                }
                else
                {
                    hilite.gameObject.SetActive(false);
                }
            };

            SetHilitePosition(hiliteAbove, visibleAbove, -90);
            SetHilitePosition(hiliteBelow, visibleBelow, -180);

            // Clears transitioning once no curve is running and both values rest at an end point.
            if(transitioning && !IsChanging() && (openValue == 0 || openValue == 1) && (shrinkValue == 0 || shrinkValue == 1))
                transitioning = false;
        }

        // Coasting integrates velocity in degrees per second. Past a limit the decay per frame
        // becomes drag cubed (0.512), and very small speeds are zeroed.
        if(fingerId == -1 && velocity != 0)
        {
            float arcDiff = velocity * Time.deltaTime;
            arcPosition += arcDiff;
            velocity *= drag;
            if(arcPosition < minArcPosition || arcPosition > maxArcPosition)
                velocity *= drag * drag;

            if(Mathf.Abs(velocity) < 0.01f)
                velocity = 0;
        }

        // When no finger holds the ring, it springs back inside the limits. At 60 fps each frame
        // covers about 11.7% of the remaining gap.
        if(fingerId == -1)
        {
            const float LERP_SPEED = 7.0f;
            if(arcPosition > maxArcPosition)
                arcPosition = Mathf.Lerp(arcPosition, maxArcPosition, Time.deltaTime * LERP_SPEED);
            if(arcPosition < minArcPosition)
                arcPosition = Mathf.Lerp(arcPosition, minArcPosition, Time.deltaTime * LERP_SPEED);
        }

        // Stored for the change test on the next frame.
        lastOpenValue = openValue;
        lastShrinkValue = shrinkValue;
    }

    /// <summary>
    /// Ignored when already open. The curve starts from the current value, capped at 1, so
    /// reopening during a close continues from where it is. With time 0 no curve is made, and
    /// openValue is not changed here.
    /// </summary>
    public virtual void Open(float position, float time)
    {
        if(this.open)
            return;

        this.SetArcPosition(position);
        if(time > 0)
        {
            this.openCurve = new LinearInterpol(Mathf.Min(this.openValue, 1), 1, time);
            this.openCurve.timeWarp = Interpol.SineSlowEnd; 
            UnShrinkItems(time);
        }
                
        this.transitioning = true;
        this.open = true;
    }

    public virtual void Open(float position) { Open(position, 0); }

    /// <summary>
    /// Animates from the current value to 0. Update clears the items when the curve ends. The call
    /// is ignored when the level is not open.
    /// </summary>
    public virtual void Close(float time)
    {
        if(!this.open)
            return;

        this.openCurve = new LinearInterpol(this.openValue, 0, time);
        this.openCurve.timeWarp = Interpol.SineSlowStartEnd; 
        this.transitioning = true;
        this.open = false;
    }

    /// <summary>
    /// Restarts a running open curve from value and keeps its end value as the target. Without a
    /// running curve it does nothing.
    /// </summary>
    public virtual void ResetCurve(float value, float time)
    {
        if(openCurve != null)
            openCurve = new LinearInterpol(value, openCurve.V(openCurve.end), time);
    }

    /// <summary>
    /// Both shrink methods animate from the current shrinkValue, so reversing midway does not jump.
    /// </summary>
    public virtual void ShrinkItems(float time)
    {
        this.shrinkCurve =  new LinearInterpol(this.shrinkValue, 0, time);
        this.shrinkCurve.timeWarp = Interpol.SineSlowStart; 
        this.transitioning = true;
        this.shrunk = true;
    }

    public virtual void UnShrinkItems(float time)
    {
        this.shrinkCurve =  new LinearInterpol(this.shrinkValue, 1, time);
        this.shrinkCurve.timeWarp = Interpol.SineSlowEnd; 
        this.transitioning = true;
        this.shrunk = false;
    }

    public virtual void SetBackground(Texture2D bgTexture)
    {
        this.GetComponent<Renderer>().material.mainTexture = bgTexture;
    }

    /// <summary>
    /// Rebuilds the ring mesh with inner radius radius and outer radius radius + width.
    /// </summary>
    public virtual void SetSize(float radius, float width)
    {
        this.radius = radius;
        this.width = width;

        Mesh mesh = ProceduralGeoGen.Initialize(this.gameObject, this.materials.Length, this.materials);
        ProceduralGeoGen.CreateCircleGeometry(mesh, Vector3.zero, 100, radius, radius + width);
        ProceduralGeoGen.Finalize(this.gameObject, mesh);
    }

    public virtual void SetItemScale(float itemScale, float itemSpacing)
    {
        this.itemScale = itemScale;
        this.itemSpacing = itemSpacing;
        // Arc length converted to degrees at the middle of the band. For example, spacing 1,
        // radius 2 and width 2 give 57.3 / 3, about 19.1°.
        this.itemArc = (360.0f / (2.0f * Mathf.PI)) * itemSpacing / (radius + width / 2);
    }

    public virtual void SetArc(float arcStart, float arc)
    {
        this.arcStart = arcStart;
        this.arc = arc;

        if(this.items != null)
        {
            // Items spanning more than the arc can scroll back by the excess. For example,
            // arcStart 0, arc 90 and 6 items at 20° give limits -30 to 0. When the items fit, max
            // is raised to min, which pins the position. A negative spacing mirrors this.
            this.minArcPosition = (itemSpacing >= 0) ? arcStart - (items.Length * this.itemArc - arc) : arcStart;
            this.maxArcPosition = (itemSpacing >= 0) ? arcStart : arcStart - (items.Length * this.itemArc - arc);
            this.maxArcPosition = Mathf.Max(this.minArcPosition, this.maxArcPosition);
        }
    }

    public virtual void SetItems(DrawerItem[] items)
    {
        this.items = items;
        if(this.items != null)
        {
            this.minArcPosition = (itemSpacing >= 0) ? arcStart - (items.Length * this.itemArc - arc) : arcStart;
            this.maxArcPosition = (itemSpacing >= 0) ? arcStart : arcStart - (items.Length * this.itemArc - arc);
            this.maxArcPosition = Mathf.Max(this.minArcPosition, this.maxArcPosition);

            foreach(DrawerItem item in items)
            {
                item.level = this;
            }
        }
    }

    /// <summary>
    /// The position is relative to arcStart and clamped to the current limits.
    /// </summary>
    public virtual void SetArcPosition(float position)
    {
        arcPosition = Mathf.Clamp(arcStart + position, minArcPosition, maxArcPosition);
    }

    public virtual DrawerItem[] GetItems()
    {
        return this.items;
    }

    /// <summary>
    /// Clears every item, drops the array, then asks Unity to unload assets no longer referenced.
    /// </summary>
    public virtual void ClearItems()
    {
        if(this.items == null)
            return;

        foreach(DrawerItem item in this.items)
        {
            item.Clear();
        }
        this.items = null;

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// The first free finger claims the level even if it hits no item. Every item receives the
    /// touch, and the last one that accepts it becomes touchedItem. The items array must be set.
    /// </summary>
    public virtual bool Touch(Finger finger)
    {
        if(fingerId == -1)
        {
            this.fingerId = finger.fingerId;
            touchedItem = null;
            for(int i = 0; i < items.Length; i++)
            {
                if(items[i].Touch(finger))
                {
                    touchedItem = items[i];
                }
            }
            return true;
        }
        return false;
    }

    public virtual bool Move(Finger finger)
    {
        if(finger.fingerId == this.fingerId)
        {
            // A move consumed by the touched item does not scroll the ring.
            if(touchedItem == null || !touchedItem.Move(finger))
            {
                if(touchedItem != null && finger.part != null) // user dragged outside of touch zone. probably changing a curve shape. cancel this drag
                {
                    touchedItem = null;
                    fingerId = -1;
                    velocity = 0;
                    return false;
                }

                // Rotates by the angle the finger swept around the ring's screen centre since the
                // last event.
                Vector2 center = (Vector2)StateControl.editorCamera.WorldToScreenPoint(transform.position);
                float angleDelta = Util.AbsAngle(finger.position - finger.deltaPosition - center, finger.position - center);

                const float DAMPENING_SIZE = 20.0f;
                if(arcPosition + angleDelta > maxArcPosition)
                {
                    // Rubber band: past a limit the step shrinks linearly and reaches 0 at 20° of
                    // overshoot. An overshoot of 5° gives ×0.75.
                    angleDelta *= Mathf.Max(0, 1.0f - (arcPosition + angleDelta - maxArcPosition) / DAMPENING_SIZE);
                    velocity = 0;
                }
                else if(arcPosition + angleDelta < minArcPosition)
                {
                    angleDelta *= Mathf.Max(0, 1.0f + (arcPosition + angleDelta - minArcPosition) / DAMPENING_SIZE);
                    velocity = 0;
                }
                else
                    velocity = angleDelta * 2.0f / Time.deltaTime * 0.5f + velocity * 0.5f;

                arcPosition += angleDelta;

                // Ticks when the position crosses a multiple of the item step or changes sign.
                if(Mathf.FloorToInt(this.arcPosition / actualItemArc) != Mathf.FloorToInt((this.arcPosition - angleDelta) / actualItemArc)
                    || Mathf.Sign(this.arcPosition) != Mathf.Sign(this.arcPosition - angleDelta))
                {
                    StateControl.guiAudio.Play("wheel_tick");
                }
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Always releases the finger. The touched item is returned only when its End accepts.
    /// </summary>
    public virtual DrawerItem End(Finger finger)
    {
        DrawerItem selectedItem = null;
        if(touchedItem != null && touchedItem.End(finger))
            selectedItem = touchedItem;
        touchedItem = null;

        fingerId = -1;

        return selectedItem;
    }

    /// <summary>
    /// Selecting unselects each other selected item unless both allow multiple selection,
    /// remembering the last one dropped. An already selected item toggles off only when canDeselect
    /// or multipleSelection is set. A null item is ignored.
    /// </summary>
    public virtual void Select(DrawerItem item)
    {
        if(item != null)
        {
            if(!item.selected)
            {
                for(int i = 0; i < items.Length; i++)
                {
                    if(items[i].selected)
                    {
                        // these items can't be selected together
                        if(!item.multipleSelection || !items[i].multipleSelection)
                        {
                            lastSelectedItem = items[i];
                            items[i].Unselect();
                        }
                    }
                }
                item.Select();
            }
            else if(item.canDeselect || item.multipleSelection)
            {
                item.Unselect();
            }
        }
    }

    /// <summary>
    /// Use this to select the last selected item in case of another item was selected in the mean time.
    /// </summary>
    public virtual void SelectLastSelected()
    {
        // If the remembered item is already selected, this goes through the toggle branch of
        // Select and may unselect it.
        if(lastSelectedItem != null)
            this.Select(lastSelectedItem);
    }

    /// <summary>
    /// Returns the first selected item, or null when none is selected or there are no items.
    /// </summary>
    public virtual DrawerItem GetSelectedItem()
    {
        if(items == null)
            return null;

        foreach(DrawerItem item in items)
        {
            if(item.selected)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// Index of the first selected item, or -1.
    /// </summary>
    public virtual int GetSelectedIndex()
    {
        if(items == null)
            return -1;

        for(int i = 0; i < items.Length; i++)
        {
            if(items[i].selected)
            {
                return i;
            }
        }
        return -1;
    }

    public virtual void OnDisable()
    {
        if(items != null)
            foreach(DrawerItem item in items)
            {
                item.Hide();
            }
    }

    /// <summary>
    /// Only items that were inside the arc are shown again.
    /// </summary>
    public virtual void OnEnable()
    {
        if(items != null)
            foreach(DrawerItem item in items)
            {
                if(!item.outOfArc)
                    item.Show();
            }
    }

    public virtual bool IsChanging()
    {
        // True while either curve is running.
        return openCurve != null || shrinkCurve != null;
    }
}
