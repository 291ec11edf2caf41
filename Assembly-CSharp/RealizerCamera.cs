/*
 * Before each render, shrinks the camera's viewport by the fractions in cameraOffset and rescales
 * the projection so the remaining area shows a cropped part of the full view at the original
 * scale. A positive offset trims the right or top edge, a negative one the left or bottom.
 */
using UnityEngine;

[System.Serializable]
public class RealizerCamera : MonoBehaviour {

	public Vector2 cameraOffset= new Vector2();
	public Rect cameraRect= new Rect();

	// Use this for initialization
	public virtual void Start() {

	}

	public virtual void OnPreRender() {
		Rect rect= new Rect(0,0,1,1);
		Vector2 rectShift= Vector2.one;
		if (cameraOffset.y >= 0) {
			rect.height -= cameraOffset.y;
			rectShift.y = 1;
		} else {
			rect.y = -cameraOffset.y;
			rect.height += cameraOffset.y;
			rectShift.y = -1;
		}

		if (cameraOffset.x >= 0) {
			rect.width -= cameraOffset.x;
			rectShift.x = 1;
		} else {
			rect.x = -cameraOffset.x;
			rect.width += cameraOffset.x;
			rectShift.x = -1;
		}

		// Offsets of 1 or more would make a zero or negative size and divide by zero below.
		if (rect.width < 0.0001f)
			rect.width = 0.0001f;
		if (rect.height < 0.0001f)
			rect.height = 0.0001f;

		// The full-screen projection is taken first, so each frame starts from the uncropped view.
		GetComponent<Camera>().rect = new Rect(0,0,1,1);
		GetComponent<Camera>().ResetProjectionMatrix();
		Matrix4x4 originalMatrix = GetComponent<Camera>().projectionMatrix;
		GetComponent<Camera>().rect = rect;

		// With offset.x 0.25, width 0.75 gives scale 1.333 and shift -0.333: NDC 1 stays 1 and
		// -0.5 maps to -1, so the viewport shows the right three quarters.
		Matrix4x4 m = Matrix4x4.TRS(
			new Vector3(rectShift.x*(-1/rect.width+1), rectShift.y*(-1/rect.height+1), 0),
			Quaternion.identity,
			new Vector3(1/rect.width, 1/rect.height, 1));
		GetComponent<Camera>().projectionMatrix = m*originalMatrix;
	}

	/// <summary>
	/// Builds a standard OpenGL-style off-centre perspective frustum from the near-plane edges and
	/// clip distances.
	/// </summary>
	public static Matrix4x4 PerspectiveOffCenter(float left, float right, float bottom, float top, float near, float far) {
		float x = 2.0f*near/(right-left);
		float y = 2.0f*near/(top-bottom);
		float a = (right+left)/(right-left);
		float b = (top+bottom)/(top-bottom);
		float c = -(far+near)/(far-near);
		float d = -(2.0f*far*near)/(far-near);
		float e = -1.0f;
		Matrix4x4 m = new Matrix4x4();
		m[0,0] = x;  m[0,1] = 0f; m[0,2] = a; m[0,3] = 0f;
		m[1,0] = 0f; m[1,1] = y;  m[1,2] = b; m[1,3] = 0f;
		m[2,0] = 0f; m[2,1] = 0f; m[2,2] = c; m[2,3] = d;
		m[3,0] = 0f; m[3,1] = 0f; m[3,2] = e; m[3,3] = 0f;
		return m;
	}
}
