// Stand-in for Unity's rendering, sound, animation and terrain types: plain holders that draw and play nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Renderer : Component {
		public bool enabled { get; set; } = true;
		/// <summary>
		/// Always false in this stub, unlike Unity, where it is true while any camera renders the
		/// object.
		/// </summary>
		public bool isVisible { get { return false; } }
		public Material material { get; set; }
		/// <summary>
		/// Reads and writes the same field as material in this stub, unlike Unity, where reading
		/// material gives the renderer its own copy of the shared material.
		/// </summary>
		public Material sharedMaterial { get { return material; } set { material = value; } }
		public bool castShadows { get; set; }
		public bool receiveShadows { get; set; }
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }

	public class Material : Object {
		public Color color { get; set; } = Color.white;
	}
	public class Texture : Object { }
	public class Texture2D : Texture { }
	public class Font : Object { }

	public class Mesh : Object {
		public Vector3[] vertices { get; set; }
		public Vector3[] normals { get; set; }
		public Vector2[] uv { get; set; }
		public Vector2[] uv2 { get; set; }
		public Color[] colors { get; set; }
		public int[] triangles { get; set; }
		public Bounds bounds { get; set; }
		public void RecalculateNormals() {
			var n = new Vector3[vertices.Length];
			for (int i = 0; i + 2 < triangles.Length; i += 3) {
				int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
				Vector3 face = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
				n[a] += face; n[b] += face; n[c] += face;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			normals = n;
		}
	}
	public class MeshFilter : Component {
		public Mesh mesh { get; set; }
		/// <summary>
		/// Same field as mesh in this stub, unlike Unity, where reading mesh gives the filter its
		/// own copy of the shared mesh.
		/// </summary>
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}

	public class GUIElement : Behaviour {
		// The engine's layout: centred on the viewport position, scaled by localScale, offset by pixelInset.
		public Rect GetScreenRect() {
			Vector3 p = transform.position, s = transform.localScale;
			Rect inset = this is GUITexture ? ((GUITexture)this).pixelInset : new Rect();
			float w = s.x * Screen.width, h = s.y * Screen.height;
			return new Rect(p.x * Screen.width - w / 2 + inset.x, p.y * Screen.height - h / 2 + inset.y, w + inset.width, h + inset.height);
		}
	}
	public class GUITexture : GUIElement {
		public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset { get; set; }
		public Texture texture { get; set; }
	}

	public class ParticleEmitter : Component {
		public bool emit { get; set; }
		/// <summary>
		/// Both overloads have empty bodies in this stub, unlike Unity's legacy emitter, which
		/// spawns particles.
		/// </summary>
		public void Emit() { }
		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color) { }
	}

	public enum WrapMode { Default = 0, Once = 1, Loop = 2 }
	public class AnimationClip : Object {
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
	}
	public class AnimationState {
		internal AnimationClip clip;
		public float time { get; set; }
		public WrapMode wrapMode { get; set; }
	}
	// Plays by game time: a clip plays for its length, a looping one until another is played. Each copy keeps its own states.
	public class Animation : Behaviour {
		Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		AnimationState playing;
		float playedAt;

		public void AddClip(AnimationClip clip, string newName) { clips = new Dictionary<string, AnimationClip>(clips) { [newName] = clip }; }
		public AnimationClip GetClip(string name) { AnimationClip c; return clips.TryGetValue(name, out c) ? c : null; }
		public AnimationState this[string name] {
			get {
				AnimationState s;
				AnimationClip c = GetClip(name);
				if (c == null) return null;
				if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState { clip = c, wrapMode = c.wrapMode };
				return s;
			}
		}
		public bool isPlaying { get { return playing != null && (playing.wrapMode == WrapMode.Loop || Time.time - playedAt + playing.time < playing.clip.length); } }
		public bool Play(string animation) {
			playing = this[animation];
			if (playing == null) return false;
			playing.time = 0;
			playedAt = Time.time;
			return true;
		}
		/// <summary>
		/// fadeLength is ignored and the clip starts at once in this stub, unlike Unity, which
		/// blends from the current clip over fadeLength seconds.
		/// </summary>
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
	}

	public class AudioClip : Object {
		public float length { get; set; }
	}
	public class AudioSource : Behaviour {
		float startedAt = float.NegativeInfinity;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public float minDistance { get; set; } = 1;
		public float maxDistance { get; set; } = 500;
		public int priority { get; set; } = 128;
		public float time { get; set; }
		public bool isPlaying { get { return clip != null && Time.time < startedAt + clip.length - time; } }
		public void Play() { startedAt = Time.time; }
		public void Stop() { startedAt = float.NegativeInfinity; }
	}

	public class TerrainData : Object {
		float[,] heights = new float[1, 1];
		public int heightmapResolution { get { return heights.GetLength(0); } set { heights = new float[value, value]; } }
		public Vector3 size { get; set; } = new Vector3(1, 1, 1);
		public int heightmapWidth { get { return heights.GetLength(1); } }
		public int heightmapHeight { get { return heights.GetLength(0); } }
		public Vector3 heightmapScale { get { return new Vector3(size.x / Math.Max(1, heightmapWidth - 1), size.y, size.z / Math.Max(1, heightmapHeight - 1)); } }
		public void SetHeights(int xBase, int yBase, float[,] heights) {
			for (int y = 0; y < heights.GetLength(0); y++)
				for (int x = 0; x < heights.GetLength(1); x++) this.heights[yBase + y, xBase + x] = heights[y, x];
		}
		// Height in world units at a point given in terrain units, interpolated between samples.
		internal float Height(float x, float z) {
			Vector3 s = heightmapScale;
			float fx = Mathf.Clamp(x / s.x, 0, heightmapWidth - 1), fz = Mathf.Clamp(z / s.z, 0, heightmapHeight - 1);
			int x0 = (int)fx, z0 = (int)fz, x1 = Math.Min(x0 + 1, heightmapWidth - 1), z1 = Math.Min(z0 + 1, heightmapHeight - 1);
			float tx = fx - x0, tz = fz - z0;
			float h = (heights[z0, x0] * (1 - tx) + heights[z0, x1] * tx) * (1 - tz) + (heights[z1, x0] * (1 - tx) + heights[z1, x1] * tx) * tz;
			return h * size.y;
		}
		public Vector3 GetInterpolatedNormal(float x, float y) {
			float px = Mathf.Clamp(x, 0, 1) * size.x, pz = Mathf.Clamp(y, 0, 1) * size.z, e = heightmapScale.x;
			return new Vector3(Height(px - e, pz) - Height(px + e, pz), 2 * e, Height(px, pz - e) - Height(px, pz + e)).normalized;
		}
	}
	public class Terrain : Behaviour {
		public TerrainData terrainData { get; set; }
		public float SampleHeight(Vector3 worldPosition) {
			Vector3 p = transform.position;
			return terrainData.Height(worldPosition.x - p.x, worldPosition.z - p.z);
		}
	}
}
