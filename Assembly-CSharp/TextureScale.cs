using UnityEngine;

/// <summary>
/// Resizes textures in place.
/// </summary>
public static class TextureScale {
	/// <summary>
	/// Resamples the texture to width x height with bilinear filtering and applies it. Halving a
	/// size averages each 2 x 2 block.
	/// </summary>
	public static void Bilinear(Texture2D texture, int width, int height) {
		Color[] src = texture.GetPixels();
		int sw = texture.width;
		int sh = texture.height;
		Color[] dst = new Color[width * height];
		for (int y = 0; y < height; y++) {
			// The centre of the new pixel, in source pixels.
			float sy = (y + 0.5f) * sh / height - 0.5f;
			for (int x = 0; x < width; x++) {
				float sx = (x + 0.5f) * sw / width - 0.5f;
				dst[y * width + x] = Sample(src, sw, sh, sx, sy);
			}
		}
		texture.Resize(width, height);
		texture.SetPixels(dst);
		texture.Apply();
	}

	/// <summary>
	/// The colour at a point between pixel centres (x, y in pixels, 0 at the first centre),
	/// clamped at the edges.
	/// </summary>
	public static Color Sample(Color[] pixels, int width, int height, float x, float y) {
		x = Mathf.Clamp(x, 0, width - 1);
		y = Mathf.Clamp(y, 0, height - 1);
		int x0 = (int)x;
		int y0 = (int)y;
		int x1 = Mathf.Min(x0 + 1, width - 1);
		int y1 = Mathf.Min(y0 + 1, height - 1);
		float fx = x - x0;
		float fy = y - y0;
		Color bottom = Color.Lerp(pixels[y0 * width + x0], pixels[y0 * width + x1], fx);
		Color top = Color.Lerp(pixels[y1 * width + x0], pixels[y1 * width + x1], fx);
		return Color.Lerp(bottom, top, fy);
	}
}
