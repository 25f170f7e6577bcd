/*
 * Resamples a Texture2D to a new size on the CPU and writes the result back into the same texture,
 * with Sample clamping every read to the edge for both the nearest-pixel and the blended path.
 */
using UnityEngine;

public static class TextureScaler {

	/// <summary>
	/// Resizes the texture in place to width x height, sampling the nearest pixel for FilterMode.Point and
	/// interpolating between the four nearest otherwise.
	/// </summary>
	public static void scale(Texture2D tex, int width, int height, FilterMode mode = FilterMode.Trilinear)
	{
		Color[] source = tex.GetPixels();
		int sourceWidth = tex.width, sourceHeight = tex.height;
		Color[] result = new Color[width * height];
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				// Maps the centre of target pixel x into source coordinates: shrinking 4 pixels to
				// 2, x = 1 gives (1 + 0.5) * 4 / 2 - 0.5 = 2.5.
				float u = (x + 0.5f) * sourceWidth / width - 0.5f;
				float v = (y + 0.5f) * sourceHeight / height - 0.5f;
				if (mode == FilterMode.Point)
				{
					result[y * width + x] = Sample(source, sourceWidth, sourceHeight, Mathf.RoundToInt(u), Mathf.RoundToInt(v));
					continue;
				}
				int x0 = Mathf.FloorToInt(u), y0 = Mathf.FloorToInt(v);
				float fx = u - x0, fy = v - y0;
				Color bottom = Color.Lerp(Sample(source, sourceWidth, sourceHeight, x0, y0), Sample(source, sourceWidth, sourceHeight, x0 + 1, y0), fx);
				Color top = Color.Lerp(Sample(source, sourceWidth, sourceHeight, x0, y0 + 1), Sample(source, sourceWidth, sourceHeight, x0 + 1, y0 + 1), fx);
				result[y * width + x] = Color.Lerp(bottom, top, fy);
			}
		}
		// Resize leaves the texture's contents undefined, so the old pixels must be read into
		// source before this call.
		tex.Resize(width, height);
		tex.SetPixels(result);
		tex.Apply();
	}

	static Color Sample(Color[] pixels, int width, int height, int x, int y)
	{
		return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
	}
}
