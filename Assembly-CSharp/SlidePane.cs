/*
 * Animates a GUITexture pane and its GUITexture and GUIText children between open and closed
 * states. Layout is based on a virtual screen size and scaled up to a minimum physical size. Start
 * records each child's layout as fractions of the virtual size. SetScaleAndPosition turns those
 * fractions into the scaled open rect, the closed rect and the slide-away offset, and it reruns on
 * enable and whenever the screen size changes. When open changes, Update starts the rect, offset
 * and alpha interpolators, then writes pixel insets, text offsets, font sizes and colours before
 * calling postUpdateFunc. Touch passes hits on visible children to hitHandler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Returning true consumes the touch, and Touch stops checking further elements.
/// </summary>
public delegate bool HitHandler(SlidePane sp, string elem);
public delegate void PostUpdateFunc(SlidePane sp);

[Serializable]
public class SlidePane : Controller
{
	[Serializable]
	public enum ScaleOrigin : int
	{
		Center = 0,
		Left = 1,
		Right = 2,
		Top = 3,
		Bottom = 4,
		TopLeft = 5,
		BottomLeft = 6,
		TopRight = 7,
		BottomRight = 8,
	}
	
	[Serializable]
	public enum AspectRatio : int
	{
		Free = 0,
		KeepHeight = 1,
		KeepWidth = 2,
	}
	
	public float expandTime = 0.2f;
	public float anchorTime = 0.2f;
	public float paneFadeTime;
	public float elemFadeTime;
	/// <summary>
	/// The anchor and expand values are read through ThreeWay, so negative, zero and positive each
	/// pick a different edge. An expand value of 2 or more leaves that axis uncollapsed when
	/// closed.
	/// </summary>
	public int vertAnchor;
	public int horizAnchor;
	public int vertExpand;
	public int horizExpand;
	public bool open;
	public bool elemsVisible = true;
	/// <summary>
	/// Start replaces any virtual size of 1 or less with the current screen size.
	/// </summary>
	public int virtualHeight = -1;
	public int virtualWidth = -1;
	public int verticalMargin = 10;
	public int horizontalMargin = 10;
	public bool useOverlay;
	/// <summary>
	/// These minimums are in millimetres and are converted to pixels through the screen dpi in
	/// SetScaleAndPosition.
	/// </summary>
	public int minPhysHeight;
	public int minPhysWidth;
	public float maxHeight = 1;
	public float maxWidth = 1;
	public SlidePane.ScaleOrigin scaleOrigin = SlidePane.ScaleOrigin.Center;
	public SlidePane.AspectRatio paneAspect = SlidePane.AspectRatio.Free;
	public SlidePane.AspectRatio childAspect = SlidePane.AspectRatio.Free;
	public bool childCenterFixAspect = true;
	public bool initialized;
	[NonSerialized]
	public static float DEFAULT_DPI = 96f;
	public PostUpdateFunc postUpdateFunc;
	public HitHandler hitHandler;
	/// <summary>
	/// elemVR holds child rects as virtual-screen fractions, filled once in Start. elemSize holds
	/// their scaled versions, rebuilt by SetScaleAndPosition and read by Update and Touch.
	/// </summary>
	protected Dictionary<GUIElement, Rect> elemSize = new Dictionary<GUIElement, Rect>();
	protected Dictionary<GUIElement, Rect> elemVR = new Dictionary<GUIElement, Rect>();
	protected Vector2 paneClosedOffs;
	protected Rect paneOpenRect;
	protected Rect paneClosedRect;
	protected RectInterpol paneRect;
	protected LinearInterpol paneOffs;
	protected Rect originalRect;
	protected RectOffset originalBorder;
	protected float originalAspect;
	protected int setWidth;
	protected int setHeight;
	protected LinearInterpol paneAlpha;
	protected LinearInterpol elemAlpha;
	protected float lastElemAlpha;
	protected float lastPaneAlpha;
	protected bool lastOpen;
	protected float timeLastUpdate;
	protected float timeLastClosed;
	protected bool lastElemsVisible;
	protected bool registerForTouch = true;
	protected float aspectFactor;
	protected float xScale = 1f;
	protected float yScale = 1f;
	public virtual float FontSizeFactor
	{
		get
		{
			// Example: with yScale 1, virtualHeight 768 and a 1536-pixel-high screen, the factor
			// is 2.
			return yScale * (Util.screen.height * 1f) / virtualHeight;
		}
		
	}
	
	public virtual void Init()
	{
	}
	
	public virtual void Start()
	{
		// Returning here leaves initialized false, and Update also returns early for a pane
		// without a GUITexture.
		if (GetComponent<GUITexture>() == null)
		{
			Debug.Log("SlidePane needs a GUITexture on its parent object");
			return;
		}
		if (registerForTouch)
		{
			TouchControl.instance.AddAfter(typeof(SelectorController), this);
		}
		if (virtualHeight <= 1 || virtualWidth <= 1)
		{
			virtualWidth = (int)Util.screen.width;
			virtualHeight = (int)Util.screen.height;
			Debug.Log("*** Virtual screen size not set, defaulting to current screen size.");
		}
		originalRect = GetComponent<GUITexture>().pixelInset;
		originalBorder = GetComponent<GUITexture>().border;
		originalAspect = 1f * Util.screen.width / Util.screen.height;
		setWidth = (int)Util.screen.width;
		setHeight = (int)Util.screen.height;
		
		{
			Component[] children = GetComponentsInChildren(typeof(Transform), true);
			for (int i = 0; i < children.Length; i++)
			{
				var child = (Transform)children[i];
				if (child.GetComponent<GUITexture>() && child.GetComponent<GUITexture>() != GetComponent<GUITexture>())
				{
					Rect r = child.GetComponent<GUITexture>().pixelInset;
					// Example: an inset x of 384 with virtualWidth 768 becomes 0.5.
					Rect r2 = new Rect(r.x / virtualWidth, r.y / virtualHeight, r.width / virtualWidth, r.height / virtualHeight);
					elemVR[child.GetComponent<GUITexture>()] = r2;
				}
				if (child.GetComponent<GUIText>())
				{
					float xo = child.GetComponent<GUIText>().pixelOffset.x;
					float yo = child.GetComponent<GUIText>().pixelOffset.y;
					float fs = child.GetComponent<GUIText>().fontSize;
					if (fs == 0)
					{
						Debug.Log("Warning: guiText fontsize is zero, using 13");
						fs = 13f;
					}
					// Text keeps its offset as the position and its font size as a height
					// fraction, with width 0. Update later writes height × screen height back as
					// the font size.
					Rect r2 = new Rect(xo / virtualWidth, yo / virtualHeight, 0f, fs / virtualHeight);
					elemVR[child.GetComponent<GUIText>()] = r2;
				}
			}
		}
		SetScaleAndPosition();
		// Initial states are applied without animation. The open alpha is 0.5, which Update
		// doubles for text.
		paneOffs = new LinearInterpol(!open ? paneClosedOffs : Vector2.zero);
		paneOffs.end = anchorTime;
		paneOffs.timeWarp = Interpol.SineSlowEnd;
		paneAlpha = new LinearInterpol(!open ? 0f : 0.5f);
		paneAlpha.end = paneFadeTime;
		// Starting the last-alpha values at 0.5 means a closed pane, whose alpha is 0, differs on
		// the first Update, so its colours get written.
		lastPaneAlpha = 0.5f;
		elemAlpha = new LinearInterpol(!(open && elemsVisible) ? 0f : 0.5f);
		elemAlpha.end = elemFadeTime;
		lastElemAlpha = 0.5f;
		lastOpen = open;
		lastElemsVisible = elemsVisible;
		initialized = true;
	}
	
	public virtual void OnEnable()
	{
		if (initialized)
		{
			// SetScaleAndPosition reads elemVR, which only Start fills, so it waits for
			// initialization.
			SetScaleAndPosition();
		}
	}
	
	public virtual void SetScaleAndPosition()
	{
		float screenAspect = 1f * Screen.width / Screen.height;
		// Example: a 16:9 screen with a 4:3 virtual size gives 1.778 / 1.333 ≈ 1.333.
		this.aspectFactor = screenAspect / (1f * virtualWidth / virtualHeight);
		Rect r = originalRect;
		RectOffset border = originalBorder;
		// The border is removed so that only the content area is scaled. Update adds it back after
		// converting to pixels.
		r.x += border.left;
		r.width -= border.horizontal;
		r.y += border.top;
		r.height -= border.vertical;
		paneOpenRect = new Rect(r.x / virtualWidth, r.y / virtualHeight, r.width / virtualWidth, r.height / virtualHeight);
		// A dpi of zero or less falls back to 96.
		float pixelsPerMm = Screen.dpi <= 0 ? DEFAULT_DPI / 25.4f : Screen.dpi / 25.4f;
		float normPhysWidth = minPhysWidth * pixelsPerMm / Screen.width;
		float normPhysHeight = minPhysHeight * pixelsPerMm / Screen.height;
		normPhysWidth = Mathf.Min(normPhysWidth, maxWidth);
		normPhysHeight = Mathf.Min(normPhysHeight, maxHeight);
		// Example: 50 mm at 96 dpi is about 189 px, or 0.185 of a 1024-wide screen. A pane width
		// of 0.1 then gives xScale 1.85. The Max keeps panes from ever shrinking below their
		// virtual size.
		xScale = Mathf.Max(1f, normPhysWidth / paneOpenRect.width);
		yScale = Mathf.Max(1f, normPhysHeight / paneOpenRect.height);
		var o = ScalePoint(paneOpenRect, scaleOrigin);
		paneOpenRect = ScaleRect(paneOpenRect, xScale, yScale, o, paneAspect, false);
		// Text x scaling is corrected for aspect only when the pane itself keeps an aspect.
		float aspectFactor = paneAspect != AspectRatio.Free ? this.aspectFactor : 1f;
		
		{
			Component[] children = GetComponentsInChildren(typeof(Transform), true);
			for (int i = 0; i < children.Length; i++)
			{
				var child = (Transform)children[i];
				if (child.GetComponent<GUITexture>() && child.GetComponent<GUITexture>() != GetComponent<GUITexture>())
				{
					elemSize[child.GetComponent<GUITexture>()] = ScaleRect(elemVR[child.GetComponent<GUITexture>()], xScale, yScale, o, childAspect, childCenterFixAspect);
				}
				if (child.GetComponent<GUIText>())
				{
					elemSize[child.GetComponent<GUIText>()] = ScaleRect(elemVR[child.GetComponent<GUIText>()], xScale / aspectFactor, yScale, o, childAspect, childCenterFixAspect);
				}
			}
		}
		paneClosedRect = paneOpenRect;
		// Example: with horizExpand 0, x 0.2 and width 0.4, the closed rect collapses to width 0
		// at x 0.4.
		if (horizExpand < 2)
		{
			paneClosedRect.x = paneOpenRect.x + ThreeWay(horizExpand, 0f, 0.5f * paneOpenRect.width, paneOpenRect.width);
			paneClosedRect.width = 0f;
		}
		if (vertExpand < 2)
		{
			paneClosedRect.y = paneOpenRect.y + ThreeWay(vertExpand, 0f, 0.5f * paneOpenRect.height, paneOpenRect.height);
			paneClosedRect.height = 0f;
		}
		// Rebuilding paneRect snaps it to the current open or closed rect.
		paneRect = new RectInterpol(!open ? paneClosedRect : paneOpenRect);
		paneRect.set_end(expandTime);
		float verticalMarginFraction = 1f * verticalMargin / virtualHeight;
		float horizontalMarginFraction = 1f * horizontalMargin / virtualWidth;
		// With a negative anchor the closed pane slides fully past the left or bottom edge plus
		// the margin. A positive anchor moves it past the right or top edge, and zero keeps it in
		// place. Example: x 0.2, width 0.4, margin 0.01 gives -0.61 or 0.81.
		paneClosedOffs = new Vector2(ThreeWay(horizAnchor, -(paneOpenRect.x + paneOpenRect.width + horizontalMarginFraction), 0f, 1f - paneOpenRect.x + horizontalMarginFraction), ThreeWay(vertAnchor, -(paneOpenRect.y + paneOpenRect.height + verticalMarginFraction), 0f, 1f - paneOpenRect.y + verticalMarginFraction));
		setWidth = Screen.width;
		setHeight = Screen.height;
	}
	
	public virtual void Update()
	{
		if (GetComponent<GUITexture>() == null)
		{
			return;
		}
		if (!initialized)
		{
			Init();
		}
		if (Screen.height != setHeight || Screen.width != setWidth)
		{
			setWidth = Screen.width;
			setHeight = Screen.height;
			SetScaleAndPosition();
		}
		float now = Time.time;
		if (lastOpen != open)
		{
			lastOpen = open;
			if (open)
			{
				paneOffs.Set(Vector2.zero);
				paneRect.Set(paneRect.VRect(), paneOpenRect, expandTime, now);
				paneAlpha.Set(0.5f);
				if (elemsVisible)
				{
					// Elements begin fading in 80% of the way through the expansion.
					elemAlpha.Set(elemAlpha.V(), 0.5f, elemFadeTime, now + expandTime * 0.8f);
				}
			}
			else
			{
				paneOffs.Set(paneClosedOffs);
				// When closing, the shrink is delayed so that the content and pane fades run
				// first.
				paneRect.Set(paneRect.VRect(), paneClosedRect, expandTime, now + Mathf.Max(elemFadeTime * 0.5f, paneFadeTime * 0.8f));
				paneAlpha.Set(0.5f, 0f, paneFadeTime, now);
				elemAlpha.Set(elemAlpha.V(), 0f, elemFadeTime, now);
				timeLastClosed = now;
			}
			timeLastUpdate = 0f;
		}
		else
		{
			if (!open)
			{
				// Once the pane has been closed longer than its longest animation plus 2 seconds,
				// Update stops rewriting it every frame.
				if (!(now - timeLastClosed <= Mathf.Max(new float[]{expandTime, anchorTime, paneFadeTime, elemFadeTime}) + 2f))
				{
					return;
				}
			}
		}
		if (elemsVisible != lastElemsVisible)
		{
			// Toggling elemsVisible switches element alpha immediately, with no fade.
			elemAlpha.Set(!(open && elemsVisible) ? 0f : 0.5f);
			lastElemsVisible = elemsVisible;
		}
		var screen = new Vector2(Util.screen.width, Util.screen.height);
		Vector2 pos = paneOffs.VVector2();
		var v = paneRect.VRect();
		// Pixel rect = (animated fraction + slide offset) × screen size.
		Rect r = new Rect((v.x + pos.x) * screen.x, (pos.y + v.y) * screen.y, v.width * screen.x, v.height * screen.y);
		var border = GetComponent<GUITexture>().border;
		r.x -= border.left;
		r.width += border.horizontal;
		r.y -= border.top;
		r.height += border.vertical;
		GetComponent<GUITexture>().pixelInset = r;
		// Colours are only rewritten when the alpha changed since the last frame.
		if (paneAlpha.V() != lastPaneAlpha)
		{
			GetComponent<GUITexture>().color = MeshUtils.AlphaColor(GetComponent<GUITexture>().color, paneAlpha.V());
		}
		lastPaneAlpha = paneAlpha.V();
		var a = elemAlpha.V();
		var childEnum = GetComponentsInChildren(typeof(Transform), true).GetEnumerator();
		while (childEnum.MoveNext())
		{
			Transform tr = childEnum.Current as Transform;
			if (tr == transform)
			{
				continue;
			}
			if (tr.GetComponent<GUITexture>())
			{
				if (elemSize.TryGetValue(tr.GetComponent<GUITexture>(), out v))
				{
					r = new Rect((v.x + pos.x) * screen.x, (pos.y + v.y) * screen.y, v.width * screen.x, v.height * screen.y);
					tr.GetComponent<GUITexture>().pixelInset = r;
					if (a != lastElemAlpha)
					{
						tr.GetComponent<GUITexture>().color = MeshUtils.AlphaColor(tr.GetComponent<GUITexture>().color, a);
					}
				}
			}
			if (tr.GetComponent<GUIText>())
			{
				if (elemSize.TryGetValue(tr.GetComponent<GUIText>(), out v))
				{
					tr.GetComponent<GUIText>().pixelOffset = new Vector2((pos.x + v.x) * screen.x, (pos.y + v.y) * screen.y);
					if (a != lastElemAlpha)
					{
						// Text alpha is doubled so that the open value 0.5 becomes fully opaque.
						tr.GetComponent<GUIText>().color = MeshUtils.AlphaColor(tr.GetComponent<GUIText>().color, a * 2f);
					}
					tr.GetComponent<GUIText>().fontSize = (int)(v.height * screen.y);
				}
			}
		}
		if (useOverlay && a != lastElemAlpha)
		{
			// The overlay is placed one unit in front of the pane's z.
			StateControl.SetOverlay(a * 2f, transform.position.z - 1f, gameObject.layer);
		}
		lastElemAlpha = a;
		if (postUpdateFunc != null)
		{
			postUpdateFunc(this);
		}
	}
	
	/// <summary>
	/// Textures get half the given alpha and texts the full value, matching Update's 0.5 and 1 open
	/// levels. lastElemAlpha is not updated here.
	/// </summary>
	public virtual void SetElemAlpha(float alpha)
	{
		
		{
			Component[] children = GetComponentsInChildren(typeof(Transform), true);
			for (int i = 0; i < children.Length; i++)
			{
				var child = (Transform)children[i];
				if (child == transform)
				{
					continue;
				}
				if (child.GetComponent<GUITexture>())
				{
					child.GetComponent<GUITexture>().color = MeshUtils.AlphaColor(child.GetComponent<GUITexture>().color, alpha * 0.5f);
				}
				if (child.GetComponent<GUIText>())
				{
					child.GetComponent<GUIText>().color = MeshUtils.AlphaColor(child.GetComponent<GUIText>().color, alpha);
				}
			}
		}
	}
	
	public virtual void SetPaneAlpha(float alpha)
	{
		GetComponent<GUITexture>().color = MeshUtils.AlphaColor(GetComponent<GUITexture>().color, alpha * 0.5f);
	}
	
	/// <summary>
	/// The larger of the two physical-size scale factors.
	/// </summary>
	public virtual float GetPhysicalScaling()
	{
		return Mathf.Max(xScale, yScale);
	}
	
	public override bool Touch(Finger finger, int catchOrder)
	{
		if (gameObject.activeInHierarchy)
		{
			if (open)
			{
				// Disabled children are skipped, as are textures with alpha under 0.49 (still
				// fading). Each hit area is widened by 1% of screen width on every side.
				if (hitHandler != null && elemsVisible)
				{
					Dictionary<GUIElement, Rect>.KeyCollection.Enumerator e = elemSize.Keys.GetEnumerator();
					while (e.MoveNext())
					{
						var elem = e.Current;
						if (!((Behaviour)elem).enabled)
						{
							continue;
						}
						if (elem.GetComponent<GUITexture>())
						{
							if (!(elem.GetComponent<GUITexture>().color.a >= 0.49f))
							{
								continue;
							}
						}
						Rect r = elem.GetScreenRect();
						float xp = finger.position.x;
						float yp = finger.position.y;
						float margin = 0.01f * Util.screen.width;
						if (xp < r.xMin - margin || xp > r.xMax + margin || yp < r.yMin - margin || yp > r.yMax + margin)
						{
							continue;
						}
						if (hitHandler(this, elem.name))
						{
							return true;
						}
					}
				}
				// When no handler consumes the touch, a hit on the pane's own texture still claims
				// it.
				if (elemsVisible)
				{
					return GetComponent<GUITexture>().HitTest(finger.position);
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Move and Stationary always report the touch as handled.
	/// </summary>
	public override bool Move(Finger finger, int catchOrder)
	{
		return true;
	}
	
	public override bool Stationary(Finger finger, int catchOrder)
	{
		return true;
	}
	
	/// <summary>
	/// Picks lt, eq or gt by the sign of v.
	/// </summary>
	private static float ThreeWay(float v, float lt, float eq, float gt)
	{
		if (v != 0)
		{
			if (v >= 0)
			{
				return gt;
			}
			else
			{
				return lt;
			}
		}
		else
		{
			return eq;
		}
	}
	
	/// <summary>
	/// Scales r about origin. Example: x 0.2, width 0.4, origin x 0.4, xScale 2 gives x 0, width
	/// 0.8. For a kept aspect, one axis is then rescaled about the origin by the scale ratio and
	/// aspectFactor. When centerFixAspect is set, the rect's own centre is used instead, except for
	/// a pane named SnapshotPane.
	/// </summary>
	protected virtual Rect ScaleRect(Rect r, float xScale, float yScale, Vector2 origin, SlidePane.AspectRatio asp, bool centerFixAspect)
	{
		Rect r2 = new Rect((r.x - origin.x) * xScale + origin.x, (r.y - origin.y) * yScale + origin.y, r.width * xScale, r.height * yScale);
		Rect r3;
		if (asp != AspectRatio.Free)
		{
			if (centerFixAspect && name != "SnapshotPane")
			{
				origin = new Vector2(r2.x + 0.5f * r2.width, r2.y + 0.5f * r2.height);
			}
			if (asp == AspectRatio.KeepHeight)
			{
				float xsMod = yScale / xScale / aspectFactor;
				r3 = new Rect((r2.x - origin.x) * xsMod + origin.x, r2.y, r2.width * xsMod, r2.height);
			}
			else
			{
				float ysMod = xScale / yScale * aspectFactor;
				r3 = new Rect(r2.x, (r2.y - origin.y) * ysMod + origin.y, r2.width, r2.height * ysMod);
			}
		}
		else
		{
			r3 = r2;
		}
		return r3;
	}
	
	/// <summary>
	/// y grows upward, so Top uses y + height. Any value outside the listed cases returns the zero
	/// vector.
	/// </summary>
	protected static Vector2 ScalePoint(Rect r, SlidePane.ScaleOrigin so)
	{
		Vector2 pos = default(Vector2);
		switch (so)
		{
			case ScaleOrigin.Center:
			{
				pos = new Vector2(r.x + 0.5f * r.width, r.y + 0.5f * r.height);
				break;
			}
			
			case ScaleOrigin.Left:
			{
				pos = new Vector2(r.x, r.y + 0.5f * r.height);
				break;
			}
			
			case ScaleOrigin.Right:
			{
				pos = new Vector2(r.x + r.width, r.y + 0.5f * r.height);
				break;
			}
			
			case ScaleOrigin.Top:
			{
				pos = new Vector2(r.x + 0.5f * r.width, r.y + r.height);
				break;
			}
			
			case ScaleOrigin.Bottom:
			{
				pos = new Vector2(r.x + 0.5f * r.width, r.y);
				break;
			}
			
			case ScaleOrigin.TopLeft:
			{
				pos = new Vector2(r.x, r.y + r.height);
				break;
			}
			
			case ScaleOrigin.BottomLeft:
			{
				pos = new Vector2(r.x, r.y);
				break;
			}
			
			case ScaleOrigin.TopRight:
			{
				pos = new Vector2(r.x + r.width, r.y + r.height);
				break;
			}
			
			case ScaleOrigin.BottomRight:
			{
				pos = new Vector2(r.x + r.width, r.y);
				break;
			}
			
		}
		return pos;
	}
	
	public virtual void Main()
	{
	}
	
}
