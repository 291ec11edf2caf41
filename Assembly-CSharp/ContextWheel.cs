using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The menu that opens round a tapped part together with its rotation gizmo: "replace" (when the
/// part has replacement parts) opens a ReplacementGizmo, "duplicate" floats a copy of the part
/// and the parts below it. The wheel closes with the gizmo, when the gizmo is touched, or after a
/// choice.
/// </summary>
[Serializable]
public class ContextWheel : Controller
{
	[HideInInspector]
	public Poser poser;

	// World size of an entry's touch area, and its gap from the gizmo rings.
	public float entrySize = 0.35f;
	// Angle between neighbouring entries, going clockwise from the top.
	public float entryArc = 40f;

	private List<string> entries = new List<string>();
	private List<GameObject> entryObjects = new List<GameObject>();

	// Wheels that made entries; a copy of a part carries a copy of this component that made none.
	private static HashSet<ContextWheel> built = new HashSet<ContextWheel>();

	public virtual void Start()
	{
		string[] replacements = poser.GetReplacementParts();
		if (replacements != null && replacements.Length > 0)
			entries.Add("replace");
		entries.Add("duplicate");

		foreach (string entry in entries)
		{
			GameObject go = new GameObject("ContextWheel " + entry);
			go.layer = LayerMask.NameToLayer("Dialog");
			SphereCollider sphere = go.AddComponent<SphereCollider>();
			sphere.radius = entrySize * 0.5f;
			sphere.isTrigger = true;
			entryObjects.Add(go);
		}
		built.Add(this);
		PlaceEntries();
		TouchControl.instance.AddFirst(this);
		Mixpanel.LogContextWheelOpen();
	}

	public virtual void Update()
	{
		if (poser == null || !poser.IsGizmoOpen())
		{
			Destroy();
			return;
		}
		PlaceEntries();
	}

	public override bool Touch(Finger finger, int catchOrder)
	{
		if (catchOrder > 0)
			return false;
		for (int i = 0; i < entryObjects.Count; i++)
		{
			if (Util.IsPointOnCollider(entryObjects[i].GetComponent<Collider>(), finger.position))
			{
				Choose(entries[i]);
				return true;
			}
		}
		return false;
	}

	public override bool Move(Finger finger, int catchOrder)
	{
		return true;
	}

	public override bool Stationary(Finger finger, int catchOrder)
	{
		return true;
	}

	public override bool End(Finger finger, int catchOrder)
	{
		return true;
	}

	public virtual void Destroy()
	{
		RemoveEntries();
		UnityEngine.Object.Destroy(this);
	}

	public virtual void OnDestroy()
	{
		RemoveEntries();
	}

	private void Choose(string entry)
	{
		Mixpanel.LogContextMenuClick(entry);
		PartControl part = poser.partControl;
		if (entry == "replace")
		{
			GameObject go = new GameObject("ReplacementGizmo");
			go.transform.position = part.transform.position;
			ReplacementGizmo gizmo = go.AddComponent<ReplacementGizmo>();
			gizmo.poser = poser;
		}
		else if (entry == "duplicate")
		{
			PartControl copy = part.DuplicatePartAndChildren();
			// The copy is set beside the original, toward the camera's right, so both can be seen.
			copy.MoveWithChildrenToTarget(part.transform.position
				+ StateControl.editorCamera.transform.right * Mathf.Max(poser.GetGizmoScale(), entrySize));
			StateControl.SaveActiveStructure();
		}
		poser.closeGizmo = true;
		Destroy();
	}

	/// <summary>
	/// The entries sit just outside the gizmo rings, across the camera's view, from the top going
	/// clockwise.
	/// </summary>
	private void PlaceEntries()
	{
		Transform cam = StateControl.editorCamera.transform;
		float radius = poser.GetGizmoScale() * 0.5f + entrySize;
		for (int i = 0; i < entryObjects.Count; i++)
		{
			float angle = (90f - i * entryArc) * Mathf.Deg2Rad;
			entryObjects[i].transform.position = transform.position
				+ (cam.right * Mathf.Cos(angle) + cam.up * Mathf.Sin(angle)) * radius;
		}
	}

	private void RemoveEntries()
	{
		if (!built.Remove(this))
			return;
		foreach (GameObject go in entryObjects)
			if (go != null)
				UnityEngine.Object.Destroy(go);
		entryObjects.Clear();
		if (TouchControl.instance != null)
			TouchControl.instance.Remove(this);
	}
}
