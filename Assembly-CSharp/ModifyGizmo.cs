using System;
using UnityEngine;

/// <summary>
/// Base of the gizmos that offer a part a ring of choices (states), one touchable indicator per
/// state. A subclass fills states before calling Start, which makes the indicators; the gizmo
/// takes touches before every other controller until it is destroyed.
/// </summary>
[Serializable]
public class ModifyGizmo : Controller
{
	[HideInInspector]
	public Poser poser;

	[HideInInspector]
	public string[] states = new string[0];

	[HideInInspector]
	public GameObject[] stateIndicators = new GameObject[0];

	// World radius of an indicator's touch area.
	public float indicatorRadius = 0.15f;

	public virtual void Awake()
	{
		gameObject.layer = LayerMask.NameToLayer("Dialog");
	}

	public virtual void Start()
	{
		stateIndicators = new GameObject[states.Length];
		for (int i = 0; i < states.Length; i++)
		{
			GameObject indicator = new GameObject("StateIndicator " + i);
			indicator.layer = gameObject.layer;
			indicator.transform.position = transform.position;
			indicator.transform.SetParent(transform);
			SphereCollider sphere = indicator.AddComponent<SphereCollider>();
			sphere.radius = indicatorRadius;
			sphere.isTrigger = true;
			stateIndicators[i] = indicator;
		}
		TouchControl.instance.AddFirst(this);
	}

	public virtual void Update()
	{
		// The choices only make sense while editing.
		if (StateControl.mode != Modes.EDITOR)
		{
			Destroy();
		}
	}

	public virtual void Destroy()
	{
		TouchControl.instance.Remove(this);
		UnityEngine.Object.Destroy(gameObject);
	}
}
