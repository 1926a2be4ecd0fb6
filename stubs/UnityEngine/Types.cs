// Stand-in for the Unity engine's value types, GUI and components: plain fields and short bodies that
// keep the state the game sets on them (a material's colours, an Animator's state, a sound playing).
using System;
using System.Collections.Generic;
using System.Linq;
using N = System.Numerics;

namespace UnityEngine {
	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static float Distance(Vector3 a, Vector3 b) => ((N.Vector3)(a - b)).Length();
		public static implicit operator N.Vector3(Vector3 v) => new N.Vector3(v.x, v.y, v.z);
		public static implicit operator Vector3(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
	}

	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Quaternion {
		internal N.Quaternion q;
		public static Quaternion identity => new Quaternion { q = N.Quaternion.Identity };
		// Degrees, applied about z, then x, then y.
		public static Quaternion Euler(float x, float y, float z) =>
			new Quaternion { q = N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad) };
		public static Vector3 operator *(Quaternion rotation, Vector3 point) => N.Vector3.Transform(point, rotation.q);
	}

	public struct Matrix4x4 {
		internal N.Matrix4x4 m;
		public Matrix4x4 inverse => new Matrix4x4 { m = N.Matrix4x4.Invert(m, out var i) ? i : m };
		public Vector3 MultiplyPoint(Vector3 point) => N.Vector3.Transform(point, m);
	}

	public static class Mathf {
		public const float Deg2Rad = (float)(Math.PI / 180);
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Cos(float f) => (float)Math.Cos(f);
	}

	public static class Random {
		static System.Random random = new System.Random();
		public static int Range(int min, int max) => random.Next(min, max);
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white => new Color(1, 1, 1);
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public static class Screen {
		public static int width = 1280, height = 720;
	}

	public enum CursorLockMode { None, Locked }

	public static class Cursor {
		public static bool visible = true;
		public static CursorLockMode lockState;
	}

	// Immediate mode GUI: example/ sets the caption pressed this frame; what was drawn is kept for it.
	public static class GUI {
		public static string pressed;
		public static List<string> drawn = new List<string>();
		/// <summary>
		/// A button counts as clicked when its caption equals the caption set this frame, so every
		/// button with that caption reports a click; Unity goes by the mouse over the Rect.
		/// </summary>
		public static bool Button(Rect position, string text, GUIStyle style) {
			drawn.Add("[" + text + "]");
			return text == pressed;
		}
		public static void Box(Rect position, string text, GUIStyle style = null) => drawn.Add(text);
		public static void Label(Rect position, string text, GUIStyle style) => drawn.Add(text);
	}

	public class GUIStyle {
		public int fontSize = 12;
		public Font font;
		public GUIStyleState normal = new GUIStyleState();
		/// <summary>
		/// Size is estimated as fontSize per character and 1.2 × fontSize per line, so "ab\nc" at
		/// 12 gives 24 by 28.8; Unity measures the font's glyphs.
		/// </summary>
		public Vector2 CalcSize(GUIContent content) {
			var lines = content.text.Split('\n');
			return new Vector2(lines.Max(l => l.Length) * fontSize, lines.Length * fontSize * 1.2f);
		}
	}

	public class GUIStyleState {
		public Color textColor;
	}

	public class GUIContent {
		public string text;
		public GUIContent(string text) { this.text = text; }
	}

	public class GUISkin : Object {
		public Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();
		public GUIStyle GetStyle(string styleName) => styles[styleName];
	}

	public class Font : Object { }

	public class TextAsset : Object {
		public string text;
		public TextAsset(string text) { this.text = text; }
	}

	public class Material : Object {
		public Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public void SetColor(string name, Color value) => colors[name] = value;
	}

	public static class RenderSettings {
		public static Material skybox;
	}

	public class Mesh : Object {
		public Vector3[] vertices = new Vector3[0];
		public void CombineMeshes(CombineInstance[] combine) =>
			vertices = combine.SelectMany(c => c.mesh.vertices.Select(c.transform.MultiplyPoint)).ToArray();
	}

	public struct CombineInstance {
		public Mesh mesh;
		public Matrix4x4 transform;
	}

	public class MeshFilter : Component {
		public Mesh sharedMesh;
	}

	public class MeshRenderer : Component {
		public Material sharedMaterial;
	}

	public class Collider : Component {
		public bool enabled = true;
	}

	public class BoxCollider : Collider { }

	public class CapsuleCollider : Collider { }

	public class MeshCollider : Collider {
		public Mesh sharedMesh;
	}

	public class Rigidbody : Component {
		public Vector3 velocity, angularVelocity;
	}

	public class Animator : Behaviour {
		public string state;
		public void Play(string stateName) => state = stateName;
		/// <summary>
		/// A trigger becomes the state at once; in Unity it only sets a parameter that transitions
		/// read.
		/// </summary>
		public void SetTrigger(string name) => state = name;
	}

	public class AudioSource : Behaviour {
		public bool isPlaying;
		public void Play() => isPlaying = true;
	}

	public class ParticleSystem : Component {
		public bool isPlaying;
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}
}

namespace UnityEngine.UI {
	public class Text : MonoBehaviour {
		public string text = "";
	}
}
