// Stand-in for the Unity engine (UnityEngine): camera, lights, audio, textures, sprites and text meshes. Nothing is
// rendered or played: they keep their state; textures hold real pixels and encode through StbImageWriteSharp and
// decode through StbImageSharp.
using System;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60;
		public static Camera main
		{
			get { return Engine.Live().Where(g => g.tag == "MainCamera" && g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c && c.enabled); }
		}
		/// <summary>
		/// The ray starts at the camera's position, and its direction comes from fieldOfView and
		/// the Screen size alone; Unity starts it on the near clip plane and uses the camera's own
		/// pixel rect.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float x = (position.x / Screen.width * 2 - 1) * tan * Screen.width / Screen.height;
			float y = (position.y / Screen.height * 2 - 1) * tan;
			return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1));
		}
	}

	public enum LightType { Spot, Directional, Point, Area }
	public enum LightShadows { None, Hard, Soft }

	public class Light : Behaviour
	{
		public LightType type = LightType.Directional;
		public LightShadows shadows;
		/// <summary>
		/// The layer argument is ignored here: every active light of the given type is returned,
		/// while Unity returns only the lights that affect that layer.
		/// </summary>
		public static Light[] GetLights(LightType type, int layer)
		{
			return Object.FindObjectsOfType<Light>().Where(l => l.type == type && l.isActiveAndEnabled).ToArray();
		}
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public float pitch = 1;
		public bool loop;
		public bool isPlaying { get; private set; }
		/// <summary>
		/// Nothing plays, so isPlaying stays true until Stop; in Unity it turns false once a clip
		/// that does not loop has ended.
		/// </summary>
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		/// <summary>
		/// This does nothing here, while Unity plays the clip once over whatever is already
		/// playing.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
	}

	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		public FilterMode filterMode = FilterMode.Bilinear;
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	/// <summary>Pixels are kept bottom row first, as in Unity.</summary>
	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) { Resize(width, height); }
		/// <summary>
		/// The format and mipChain arguments are ignored, so pixels are always kept as Color
		/// values.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

		public bool Resize(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
			return true;
		}
		public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
		public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
		/// <summary>
		/// This does nothing here, because reads already come from the stored pixels; Unity uploads
		/// the changes to the GPU.
		/// </summary>
		public void Apply() { }
		/// <summary>There is no renderer: the screen reads as black.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height && destY + y < height; y++)
				for (int x = 0; x < (int)source.width && destX + x < width; x++)
					SetPixel(destX + x, destY + y, Color.black);
		}

		byte[] Bytes()
		{
			byte[] data = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					Color c = pixels[(height - 1 - y) * width + x];
					int i = (y * width + x) * 4;
					data[i] = (byte)Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255);
					data[i + 1] = (byte)Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255);
					data[i + 2] = (byte)Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255);
					data[i + 3] = (byte)Mathf.RoundToInt(Mathf.Clamp01(c.a) * 255);
				}
			return data;
		}
		public byte[] EncodeToPNG()
		{
			MemoryStream stream = new MemoryStream();
			new ImageWriter().WritePng(Bytes(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
			return stream.ToArray();
		}
		public byte[] EncodeToJPG(int quality = 75)
		{
			MemoryStream stream = new MemoryStream();
			new ImageWriter().WriteJpg(Bytes(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
			return stream.ToArray();
		}
		public bool LoadImage(byte[] data)
		{
			ImageResult image;
			try { image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			Resize(image.Width, image.Height);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					int i = ((height - 1 - y) * width + x) * 4;
					pixels[y * width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
				}
			return true;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		/// <summary>
		/// The pivot is dropped, unlike Unity, where the sprite keeps it.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
	}

	public enum TextAlignment { Left, Center, Right }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class TextMesh : Component
	{
		public string text;
		public float characterSize = 1;
		public int fontSize;
		public Color color = Color.white;
		public TextAlignment alignment;
		public TextAnchor anchor;
	}
}
