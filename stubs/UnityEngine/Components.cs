// Stand-in for the Unity engine: renderers, text, animation, audio and particle components.
// Nothing is drawn or played; each keeps the state the game sets and reads back.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		public Color color = Color.white;
		public Vector2 mainTextureOffset, mainTextureScale = Vector2.one;
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		public void SetColor(string property, Color c) { properties[property] = c; }
		public void SetFloat(string property, float f) { properties[property] = f; }
		public void SetVector(string property, Vector4 v) { properties[property] = v; }
	}

	public static class Shader
	{
		public static readonly Dictionary<string, Color> globals = new Dictionary<string, Color>();
		public static void SetGlobalColor(string property, Color c) { globals[property] = c; }
	}

	public class Texture2D : Object { }
	public class Font : Object { }

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[4];
		public List<Color> colors = new List<Color>();
		public void SetColors(List<Color> inColors) { colors = new List<Color>(inColors); }
	}

	public class MeshFilter : Component
	{
		Mesh meshInstance;
		public Mesh mesh { get { return meshInstance ?? (meshInstance = new Mesh()); } set { meshInstance = value; } }
	}

	public class Renderer : Component
	{
		Material materialInstance;
		public bool enabled = true;
		public Material material { get { return materialInstance ?? (materialInstance = new Material()); } set { materialInstance = value; } }

		/// <summary>A text mesh is as wide as its longest line and as tall as its lines, in character sizes.</summary>
		public Bounds bounds
		{
			get
			{
				TextMesh tm = GetComponent<TextMesh>();
				if (tm == null) return new Bounds(transform.position, Vector3.Scale(transform.lossyScale, Vector3.one));
				string[] lines = (tm.text ?? "").Split('\n');
				int longest = 0;
				foreach (string l in lines) longest = Mathf.Max(longest, l.Length);
				float scale = tm.characterSize * 10;
				return new Bounds(transform.position, new Vector3(longest * scale * 0.6f, lines.Length * scale, 0));
			}
		}
	}

	[RequireComponent(typeof(MeshFilter))]
	public class MeshRenderer : Renderer { }

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	[RequireComponent(typeof(MeshRenderer))]
	public class TextMesh : Component
	{
		public string text = "";
		public Font font;
		public float characterSize = 1;
		public Color color = Color.white;
	}

	public class GUIText : Behaviour
	{
		public string text;
		public Vector2 pixelOffset;
	}

	public class AnimationClip : Object
	{
		public float length;
	}

	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
		public AnimationClip clip = new AnimationClip();
		public string playing;

		public bool Play() { playing = clip.name; return true; }
		public bool Play(string name) { playing = name; return true; }
		public void Stop() { playing = null; }
		public void Stop(string name) { if (playing == name) playing = null; }
		public AnimationClip GetClip(string name)
		{
			if (!clips.TryGetValue(name, out AnimationClip c)) clips[name] = c = new AnimationClip { name = name };
			return c;
		}
	}

	public class ParticleSystem : Component
	{
		public int playCount;
		public void Play() { playCount++; }
	}

	public class AudioSource : Behaviour
	{
		public bool isPlaying;
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class Collider2D : Behaviour { }
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		readonly RectTransform rect = new RectTransform();
		public Color color;
		public Font font;
		public int fontSize, resizeTextMinSize, resizeTextMaxSize;
		public FontStyle fontStyle;
		public float lineSpacing;
		public TextAnchor alignment;
		public bool resizeTextForBestFit;
		public RectTransform rectTransform { get { return rect; } }
	}
}
