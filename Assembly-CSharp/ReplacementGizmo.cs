/*
 * Shows the poser's replacement part IDs as small copies in a ring around the poser, and lets a
 * touch swap the poser's part for one of them. Start reads the IDs into states and builds a copy
 * for each state indicator. Update places the indicators and copies on a circle each frame.
 * Touching an indicator runs SwapIn, which animates the copy onto the poser, installs the real
 * replacement, puts the replaced part's ID into that slot and saves the structure. Touching
 * elsewhere flags the gizmo for destruction on the next Update.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class ReplacementGizmo : ModifyGizmo
{
	private GameObject[] stateIndicatorParts;

	private float partScale;

	private Vector3 gizmoOrigin;

	private bool destroy;

	public ReplacementGizmo()
	{
		partScale = 0.4f;
	}

	public override void Awake()
	{
		base.Awake();
	}

	public override void Start()
	{
		states = poser.GetReplacementParts();
		base.Start();
		stateIndicatorParts = new GameObject[states.Length];
		for (int i = 0; i < stateIndicators.Length; i++)
		{
			SetStateIndicatorPart(
				i,
				states[i]);
		}
		// Stored in the parent's local space and turned back into world space each Update, so the
		// ring follows the parent while staying fixed at where the poser began.
		gizmoOrigin = poser.transform.localPosition;
	}

	public override void Update()
	{
		base.Update();
		Vector3 vector = poser.transform.parent.TransformPoint(
			gizmoOrigin);
		// Angle step in radians: with 4 indicators it is π/2, that is 90°.
		float num = 6.28318548f / stateIndicators.Length;
		Vector3 vector2 = vector + Vector3.up * 0.5f;
		// With an even count the first position is turned by half a step, so the ring is symmetric
		// about the vertical. With 4 indicators they sit at 45°, 135°, 225° and 315° from the top;
		// with an odd count the first sits straight above.
		if (stateIndicators.Length % 2 == 0)
		{
			vector2 = Util.RotateVectorAroundPoint(
				vector2,
				vector,
				num * 0.5f * Mathf.Rad2Deg,
				-Vector3.forward);
		}
		for (int i = 0; i < stateIndicators.Length; i++)
		{
			if (i != 0)
			{
				vector2 = Util.RotateVectorAroundPoint(
					vector2,
					vector,
					num * Mathf.Rad2Deg,
					-Vector3.forward);
			}
			stateIndicators[i].transform.position = vector2;
			stateIndicatorParts[i].transform.position = vector2;
		}
		// The flag is cleared every frame, so a request from Touch acts only on the next Update
		// and is dropped if the camera is moving then.
		if (destroy && !StateControl.movingCamera)
		{
			Destroy();
		}
		destroy = false;
	}

	public virtual void SetStateIndicatorPart(int state, string partID)
	{
		if (stateIndicatorParts[state] != null)
		{
			UnityEngine.Object.Destroy(stateIndicatorParts[state]);
		}
		stateIndicatorParts[state] = UnityEngine.Object.Instantiate(PartSupplier.GetPart(partID)) as GameObject;
		PartControl partControl = (PartControl)
			stateIndicatorParts[state].GetComponent(typeof(PartControl));
		partControl.deadPart = true;
		partControl.Start();
		// partScale is 0.4 from the constructor, so the fixed scale is used; only zero falls back
		// to volume downscaling.
		if (partScale != 0)
		{
			partControl.transform.localScale = Vector3.one * partScale;
		}
		else
		{
			partControl.DownScalePartVolume(0.025f);
		}
		Util.SetLayerRecursively(partControl.gameObject, LayerMask.NameToLayer("Dialog"));
		stateIndicatorParts[state].transform.SetParent(stateIndicators[state].transform);
	}

	public virtual IEnumerator SwapIn(int state, float time)
	{
		float delta = 0.0f;
		LinearInterpol swapCurve = new LinearInterpol(
			stateIndicatorParts[state].transform.position,
			poser.transform.position,
			time);
		swapCurve.timeWarp = Interpol.SineSlowStartEnd;
		LinearInterpol growCurve = new LinearInterpol(
			stateIndicatorParts[state].transform.localScale,
			Vector3.one,
			time);
		growCurve.timeWarp = Interpol.SineSlowStartEnd;
		SphericalInterpol turnCurve = new SphericalInterpol(
			stateIndicatorParts[state].transform.rotation,
			poser.transform.rotation,
			time);
		turnCurve.timeWarp = Interpol.SineSlowStartEnd;
		LinearInterpol colorCurve = new LinearInterpol(
			((PartControl)stateIndicatorParts[state].
				GetComponent(typeof(PartControl))).GetColor(),
			poser.partControl.GetColor(),
			time);
		LinearInterpol specCurve = new LinearInterpol(
			((PartControl)stateIndicatorParts[state].
				GetComponent(typeof(PartControl))).GetSpecular(),
			poser.partControl.GetSpecular(),
			time);
		// Each curve value is applied before deltaTime is added, so the final frame may stop just
		// short of the curve's end.
		while (delta < time)
		{
			stateIndicatorParts[state].transform.position = swapCurve.VVector3();
			stateIndicatorParts[state].transform.localScale = growCurve.VVector3();
			stateIndicatorParts[state].transform.rotation = turnCurve.VQuaternion();
			((PartControl)stateIndicatorParts[state].GetComponent(typeof(PartControl))).SetColor(
				colorCurve.VColor(),
				specCurve.VColor());
			delta += Time.deltaTime;
			yield return null;
		}
		// The replacement is built from the slot's ID before the next line overwrites that slot
		// with the poser's current ID, so the slot afterwards offers the part just removed.
		GameObject newPart = UnityEngine.Object.Instantiate(PartSupplier.GetPart(states[state])) as GameObject;
		PartControl newPartControl = (PartControl)newPart.GetComponent(typeof(PartControl));
		states[state] = poser.GetPartIDString();
		SetStateIndicatorPart(state, states[state]);
		stateIndicatorParts[state].transform.position = stateIndicators[state].transform.position;
		// Read after the rebuild, so this is the partScale size; it is zeroed and then grown back
		// over 0.2 seconds.
		float scale = stateIndicatorParts[state].transform.localScale.x;
		stateIndicatorParts[state].transform.localScale = Vector3.zero;
		StartCoroutine(GrowPart(state, scale, 0.2f));
		newPartControl.Start();
		newPartControl.ReplacePart(poser.partControl);
		newPartControl.PaintMeshRecursively(poser.partControl.origMaterial);
		newPartControl.origColor = poser.partControl.origColor;
		// Later swaps and the ring now follow the replacement part.
		poser = newPartControl.poser;
		StateControl.SaveActiveStructure();
	}

	public virtual IEnumerator GrowPart(int state, float size, float time)
	{
		float delta = 0.0f;
		LinearInterpol growCurve = new LinearInterpol(Vector3.zero, Vector3.one * size, time);
		growCurve.timeWarp = Interpol.SineSlowStartEnd;
		while (delta < time)
		{
			stateIndicatorParts[state].transform.localScale = growCurve.VVector3();
			delta += Time.deltaTime;
			yield return null;
		}
	}

	public override bool Touch(Finger finger, int catchOrder)
	{
		// Any positive catch order declines the touch and requests destruction.
		if (catchOrder > 0)
		{
			destroy = true;
			return false;
		}
		for (int i = 0; i < stateIndicators.Length; i++)
		{
			if (Util.IsPointOnCollider(
				stateIndicators[i].GetComponentInChildren(typeof(Collider)) as Collider,
				finger.position))
			{
				StateControl.guiAudio.Play("exchange_part");
				StartCoroutine(SwapIn(i, 0.2f));
				return true;
			}
		}
		destroy = true;
		return false;
	}

	public override bool Move(Finger finger, int catchOrder)
	{
		return true;
	}

	public override bool Stationary(Finger finger, int catchOrder)
	{
		return Move(finger, catchOrder);
	}

	public override bool End(Finger finger, int catchOrder)
	{
		return true;
	}

	public override void Destroy()
	{
		// Destroy may run before Start has allocated the array.
		if (!object.ReferenceEquals(stateIndicatorParts, null))
		{
			for (int i = 0; i < stateIndicatorParts.Length; i++)
			{
				UnityEngine.Object.Destroy(stateIndicatorParts[i]);
			}
		}
		base.Destroy();
	}
}
