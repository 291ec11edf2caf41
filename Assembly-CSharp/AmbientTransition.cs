using UnityEngine;

public class AmbientTransition : MonoBehaviour {

	public float blend;
	public Color boxColor;
	private Color sourceColor;
	private Color targetColor;

	public Color[] ambientList;
	private int currentIndex = -1;

	private Animator animator;

	// Use this for initialization
	void Start ()
	{
		sourceColor = boxColor;
		// The Animator's "switch" animation is expected to drive blend from 0 to 1 and then call
		// EndOfTransition.
		animator = (Animator)GetComponent(typeof(Animator));
	}

	public void SwapTo (int index, bool instant)
	{
		// A repeated index is ignored. A negative index is not rejected. An instant swap sets
		// both source and target, so Update applies it at once whatever the blend value.
		if (index < ambientList.Length && index != currentIndex) {
			targetColor = ambientList[index];
			currentIndex = index;

			if (!instant) {
				animator.SetTrigger("switch");
			} else {
				sourceColor = targetColor;
			}
		}
	}

	public void SwapToBox ()
	{
		targetColor = boxColor;
		currentIndex = -1;
		animator.SetTrigger ("switch");
	}

	// Update is called once per frame
	void Update ()
	{
		// This runs every frame, so ambient light follows blend while the animation moves it.
		RenderSettings.ambientLight = Color.Lerp(sourceColor, targetColor, blend);
	}

	/// <summary>
	/// Called from an animation event. It makes the target the new source so the next transition
	/// starts from it.
	/// </summary>
	void EndOfTransition ()
	{
		RenderSettings.ambientLight = targetColor;
		sourceColor = targetColor;
	}
}
