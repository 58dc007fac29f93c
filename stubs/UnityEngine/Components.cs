// Stand-in for Unity's built-in components and assets: cameras, renderers, materials, particles, audio and physics bodies. Nothing is drawn or played.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Mesh : Object { }
	public class Texture : Object { }
	public class RenderTexture : Texture { public int width, height, depth; public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; } }

	public class Material : Object {
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public Material(string name) { this.name = name; }
		public Material(Material source) { name = source.name; foreach (var pair in source.colors) colors[pair.Key] = pair.Value; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Color GetColor(string propertyName) { return colors.TryGetValue(propertyName, out Color c) ? c : Color.white; }
		public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
	}

	public class Camera : Behaviour {
		public Color backgroundColor = Color.black;
		public RenderTexture targetTexture;
		/// <summary>
		/// This is always the screen size, even with a targetTexture set, unlike Unity, which gives
		/// the camera's own pixel rect.
		/// </summary>
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public static Camera main {
			get {
				foreach (GameObject go in Engine.SceneObjects())
					if (go.activeInHierarchy && go.tag == "MainCamera" && go.GetComponent<Camera>() is Camera c && c && c.enabled) return c;
				return null;
			}
		}
		// A plain projection: the board's x and z spread over the screen around its centre.
		public Vector3 WorldToScreenPoint(Vector3 p) { return new Vector3(Screen.width / 2f + (p.x - p.z) * 50f, Screen.height / 2f + (p.x + p.z) * 25f + p.y * 50f, 10f); }
	}
	public class Projector : Behaviour { }

	/// <summary>
	/// Reading mesh gives the shared mesh itself, unlike Unity, which hands the filter its own copy
	/// on first read.
	/// </summary>
	public class MeshFilter : Component { public Mesh sharedMesh; public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } } }
	public class Renderer : Component {
		public bool enabled = true;
		public Material[] sharedMaterials = new Material[0];
		[NonSerialized] bool instanced;
		public Material sharedMaterial {
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
		}
		// Like Unity, the first read of material gives this renderer its own copy.
		public Material material {
			get {
				if (!instanced && sharedMaterial != null) { instanced = true; sharedMaterial = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" }; }
				return sharedMaterial;
			}
			set { sharedMaterial = value; instanced = true; }
		}
	}
	public class MeshRenderer : Renderer { }
	public class ParticleSystemRenderer : Renderer { }

	public class ParticleSystem : Component {
		public int maxParticles = 1000;
		public MinMaxCurve startSpeed = new MinMaxCurve(5f);
		[NonSerialized] public bool isPlaying;
		[NonSerialized] public int particleCount;
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Emit(int count) { particleCount += count; }
		public MainModule main { get { return new MainModule(this); } }

		public struct MainModule {
			readonly ParticleSystem system;
			internal MainModule(ParticleSystem system) { this.system = system; }
			public int maxParticles { get { return system.maxParticles; } set { system.maxParticles = value; } }
			public MinMaxCurve startSpeed { get { return system.startSpeed; } set { system.startSpeed = value; } }
		}
		public struct MinMaxCurve {
			public float constantMin, constantMax;
			public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
			public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}
	}

	public class AudioClip : Object { public AudioClip(string name) { this.name = name; } }
	public class AudioSource : Behaviour {
		public float pitch = 1f, volume = 1f;
		public AudioClip clip;
		public void Play() { PlayOneShot(clip); }
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) {
			if (clip == null) Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
			else Debug.Log("[sound] " + clip.name + (pitch != 1f ? " (pitch " + pitch.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + ")" : ""));
		}
	}

	public class Rigidbody : Component { public float mass = 1f; }
	public class Collider : Component { public bool enabled = true; }
	public class BoxCollider : Collider { public Vector3 size = Vector3.one, center; }

	public class Canvas : Behaviour { }
}
