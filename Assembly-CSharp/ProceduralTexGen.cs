using System;
using UnityEngine;

/// <summary>
/// Static helpers that draw a texture in code: Initialize makes it, the drawing calls combine a
/// generated value with each pixel through a PixelOp, Finalize uploads it.
/// </summary>
[Serializable]
public class ProceduralTexGen : MonoBehaviour {
	/// <summary>
	/// Combines the pixel already there (dst) with the generated one (src).
	/// </summary>
	public delegate Color PixelOp(Color dst, Color src);

	public static Texture2D Initialize(int width, int height) {
		Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
		return texture;
	}

	public static void Fill(Texture2D texture, Color color) {
		Color[] pixels = new Color[texture.width * texture.height];
		for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
		texture.SetPixels(pixels);
	}

	// The generated value runs from 0 on the bottom row to 1 on the top row, in every channel.
	public static void LinearGradient(Texture2D texture, PixelOp op) {
		Color[] pixels = texture.GetPixels();
		int w = texture.width;
		int h = texture.height;
		for (int y = 0; y < h; y++) {
			float v = h > 1 ? (float)y / (h - 1) : 1f;
			Color src = new Color(v, v, v, v);
			for (int x = 0; x < w; x++) pixels[y * w + x] = op(pixels[y * w + x], src);
		}
		texture.SetPixels(pixels);
	}

	/// <summary>
	/// The shading of a band seen edge on, across the rows: 1 over the middle solidDistance of the
	/// height, falling to 0 at the top and bottom edges. A ring mapped with v from inner to outer
	/// radius thus gets soft edges.
	/// </summary>
	public static void CylindricalShadowGradient(Texture2D texture, PixelOp op, float solidDistance) {
		Color[] pixels = texture.GetPixels();
		int w = texture.width;
		int h = texture.height;
		for (int y = 0; y < h; y++) {
			// d is 0 in the middle row and 1 on the edge rows.
			float d = h > 1 ? Mathf.Abs(2f * y / (h - 1) - 1f) : 0f;
			float v = 1f;
			if (d > solidDistance) {
				// The fall-off follows a circle, as light across a cylinder does.
				float e = (d - solidDistance) / Mathf.Max(1f - solidDistance, 0.0001f);
				v = Mathf.Sqrt(Mathf.Max(0f, 1f - e * e));
			}
			Color src = new Color(v, v, v, v);
			for (int x = 0; x < w; x++) pixels[y * w + x] = op(pixels[y * w + x], src);
		}
		texture.SetPixels(pixels);
	}

	// Replaces the pixel.
	public static Color PassRGBA(Color dst, Color src) {
		return src;
	}

	// Keeps the colour and scales its alpha.
	public static Color MulA(Color dst, Color src) {
		return new Color(dst.r, dst.g, dst.b, dst.a * src.a);
	}

	public static void Finalize(Texture2D texture) {
		texture.Apply();
	}
}
