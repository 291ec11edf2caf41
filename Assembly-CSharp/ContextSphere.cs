using System;
using UnityEngine;

/// <summary>
/// The bubble shown round a part after it is posed. It grows in from nothing to its prefab size
/// and, when DestroySphere is called, shrinks away and removes itself.
/// </summary>
[Serializable]
public class ContextSphere : MonoBehaviour
{
	[HideInInspector]
	public Poser poser;

	public float growTime = 0.2f;

	private Vector3 fullScale;
	private float scale;
	private bool shrinking;

	public virtual void Start()
	{
		fullScale = transform.localScale;
		transform.localScale = Vector3.zero;
	}

	public virtual void Update()
	{
		float step = growTime > 0 ? Time.deltaTime / growTime : 1f;
		scale = Mathf.Clamp01(scale + (shrinking ? -step : step));
		transform.localScale = fullScale * scale;
		if (shrinking && scale <= 0)
			Destroy(gameObject);
	}

	public virtual void DestroySphere()
	{
		shrinking = true;
	}
}
