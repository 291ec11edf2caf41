/*
 * Builds Transform and arbitrary float curves on a legacy AnimationClip from start and end values.
 * The shape of each curve comes from a caller-supplied factory, which receives time zero, the
 * start value, the clip length and the end value. Every rotation helper funnels through
 * RotationQuat, which animates the four quaternion components separately. Initialize supplies the
 * Animation component, Finalize adjusts the quaternion curves already on a clip, and AddClip
 * registers the clip with an end-of-clip event carrying its name.
 */
using System;
using UnityEngine;

[Serializable]
public class ProceduralAnimGen : MonoBehaviour {
	/// <summary>
	/// Each quaternion component gets its own curve, so the in-between values come from
	/// interpolating the components one by one, not from a spherical blend of the two rotations.
	/// </summary>
	public static void RotationQuat(AnimationClip animationClip, float length, Quaternion startRotation, Quaternion endRotation, CompilerGenerated.bw animationCreation) {
		AnimationCurve curve = animationCreation(0f, startRotation.x, length, endRotation.x);
		AnimationCurve curve2 = animationCreation(0f, startRotation.y, length, endRotation.y);
		AnimationCurve curve3 = animationCreation(0f, startRotation.z, length, endRotation.z);
		AnimationCurve curve4 = animationCreation(0f, startRotation.w, length, endRotation.w);
		// The empty path binds the curve to the Transform of the object playing the clip itself,
		// not to a child.
		animationClip.SetCurve(string.Empty, typeof(Transform), "localRotation.x", curve);
		animationClip.SetCurve(string.Empty, typeof(Transform), "localRotation.y", curve2);
		animationClip.SetCurve(string.Empty, typeof(Transform), "localRotation.z", curve3);
		animationClip.SetCurve(string.Empty, typeof(Transform), "localRotation.w", curve4);
	}

	/// <summary>
	/// Angles are in degrees and pass through Quaternion.Euler. Only the orientation at each end is
	/// kept, so the path taken or the number of full turns between the two angles is lost.
	/// </summary>
	public static void RotateXYZ(AnimationClip animationClip, float length, Vector3 startRotation, Vector3 endRotation, CompilerGenerated.bw animationCreation) {
		RotationQuat(animationClip, length, Quaternion.Euler(startRotation), Quaternion.Euler(endRotation), animationCreation);
	}

	/// <summary>
	/// All four localRotation curves are written with the other two axes fixed at zero. Any Y or Z
	/// rotation the object had is therefore replaced during playback, not preserved.
	/// </summary>
	public static void RotateX(AnimationClip animationClip, float length, float startX, float endX, CompilerGenerated.bw animationCreation) {
		Vector3 a = new Vector3(startX, 0f, 0f);
		Vector3 b = new Vector3(endX, 0f, 0f);
		RotationQuat(animationClip, length, Quaternion.Euler(a), Quaternion.Euler(b), animationCreation);
	}

	public static void RotateY(AnimationClip animationClip, float length, float startY, float endY, CompilerGenerated.bw animationCreation) {
		Vector3 a = new Vector3(0f, startY, 0f);
		Vector3 b = new Vector3(0f, endY, 0f);
		RotationQuat(animationClip, length, Quaternion.Euler(a), Quaternion.Euler(b), animationCreation);
	}

	public static void RotateZ(AnimationClip animationClip, float length, float startZ, float endZ, CompilerGenerated.bw animationCreation) {
		Vector3 a = new Vector3(0f, 0f, startZ);
		Vector3 b = new Vector3(0f, 0f, endZ);
		RotationQuat(animationClip, length, Quaternion.Euler(a), Quaternion.Euler(b), animationCreation);
	}

	/// <summary>
	/// All three localPosition axes are animated here. The single-axis variants below write just
	/// one curve and leave the other axes out of the clip.
	/// </summary>
	public static void Translate(AnimationClip animationClip, float length, Vector3 startPosition, Vector3 endPosition, CompilerGenerated.bw animationCreation) {
		AnimationCurve curve = animationCreation(0f, startPosition.x, length, endPosition.x);
		AnimationCurve curve2 = animationCreation(0f, startPosition.y, length, endPosition.y);
		AnimationCurve curve3 = animationCreation(0f, startPosition.z, length, endPosition.z);
		animationClip.SetCurve(string.Empty, typeof(Transform), "localPosition.x", curve);
		animationClip.SetCurve(string.Empty, typeof(Transform), "localPosition.y", curve2);
		animationClip.SetCurve(string.Empty, typeof(Transform), "localPosition.z", curve3);
	}

	public static void TranslateX(AnimationClip animationClip, float length, float start, float end, CompilerGenerated.bw animationCreation) {
		AnimationCurve curve = animationCreation(0f, start, length, end);
		animationClip.SetCurve(string.Empty, typeof(Transform), "localPosition.x", curve);
	}

	public static void TranslateY(AnimationClip animationClip, float length, float start, float end, CompilerGenerated.bw animationCreation) {
		AnimationCurve curve = animationCreation(0f, start, length, end);
		animationClip.SetCurve(string.Empty, typeof(Transform), "localPosition.y", curve);
	}

	public static void TranslateZ(AnimationClip animationClip, float length, float start, float end, CompilerGenerated.bw animationCreation) {
		AnimationCurve curve = animationCreation(0f, start, length, end);
		animationClip.SetCurve(string.Empty, typeof(Transform), "localPosition.z", curve);
	}

	public static void Scale(AnimationClip animationClip, float length, Vector3 startScale, Vector3 endScale, CompilerGenerated.bw animationCreation) {
		AnimationCurve curve = animationCreation(0f, startScale.x, length, endScale.x);
		AnimationCurve curve2 = animationCreation(0f, startScale.y, length, endScale.y);
		AnimationCurve curve3 = animationCreation(0f, startScale.z, length, endScale.z);
		animationClip.SetCurve(string.Empty, typeof(Transform), "localScale.x", curve);
		animationClip.SetCurve(string.Empty, typeof(Transform), "localScale.y", curve2);
		animationClip.SetCurve(string.Empty, typeof(Transform), "localScale.z", curve3);
	}

	/// <summary>
	/// Animates any float property named by component type and property path, such as a material or
	/// light value, on the object playing the clip.
	/// </summary>
	public static void Float(AnimationClip animationClip, float length, float startValue, float endValue, Type type, string attribute, CompilerGenerated.bw animationCreation) {
		AnimationCurve curve = animationCreation(0f, startValue, length, endValue);
		animationClip.SetCurve(string.Empty, type, attribute, curve);
	}

	/// <summary>
	/// Reuses an existing Animation component when present, so repeated calls on the same object
	/// never add a second one.
	/// </summary>
	public static Animation Initialize(GameObject source) {
		Animation animation = source.GetComponent<Animation>();

		if (animation == null) {
			animation = source.AddComponent<Animation>();
		}

		return animation;
	}

	/// <summary>
	/// Call after the rotation curves are set, because it rewrites the quaternion keyframes already
	/// in the clip so that consecutive keys take the shorter arc.
	/// </summary>
	public static void Finalize(AnimationClip animationClip) {
		animationClip.EnsureQuaternionContinuity();
	}

	public static void AddClip(Animation anim, string name, AnimationClip animClip) {
		AnimationEvent animationEvent = new AnimationEvent();
		// The clip length reflects the curves already set, so all curves must be added before this
		// call, or the event lands before the true end.
		animationEvent.time = animClip.length;
		// With DontRequireReceiver, no error is raised when no component on the object defines
		// EndOfProcAnimation.
		animationEvent.messageOptions = SendMessageOptions.DontRequireReceiver;
		animationEvent.functionName = "EndOfProcAnimation";
		animationEvent.stringParameter = name;

		animClip.AddEvent(animationEvent);
		anim.AddClip(animClip, name);
	}

	public static void AddClipAndPlay(Animation anim, string name, AnimationClip animClip) {
		ProceduralAnimGen.AddClip(anim, name, animClip);
		// Playing by name works because AddClip just registered the clip under that same name.
		anim.Play(name);
	}

	public void Main() {
	}
}
