using System.Collections.Generic;

/// <summary>
/// Pixel helpers for the image layers.
/// </summary>
public static class PixUtils {
	static Dictionary<int, float[,]> bilinearCache = new Dictionary<int, float[,]>();

	/// <summary>
	/// Bilinear weights over an n x n block of pixels, by pixel (Y * n + X), one column per corner
	/// of the block: 0 bottom-left (X 0, Y n), 1 bottom-right (n, n), 2 top-left (0, 0), 3
	/// top-right (n, 0), Y counting rows from the top corners. Pixel centres are used, so each row
	/// of weights adds up to 1. The tables are shared and must not be changed.
	/// </summary>
	public static float[,] BilinearWeights(int n) {
		float[,] w;
		lock (bilinearCache) {
			if (bilinearCache.TryGetValue(n, out w)) return w;
			w = new float[n * n, 4];
			for (int y = 0; y < n; y++) {
				float v = (y + 0.5f) / n;
				for (int x = 0; x < n; x++) {
					float u = (x + 0.5f) / n;
					int i = y * n + x;
					w[i, 0] = (1 - u) * v;
					w[i, 1] = u * v;
					w[i, 2] = (1 - u) * (1 - v);
					w[i, 3] = u * (1 - v);
				}
			}
			bilinearCache[n] = w;
		}
		return w;
	}
}
