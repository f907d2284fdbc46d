// Stand-in for the Unity engine (UnityEngine): cameras, ray casts, colliders and bodies, meshes,
// lines and audio. Nothing is drawn or heard: renderers and audio sources only keep what they are
// given, and bodies neither fall nor bounce.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5;
		public float fieldOfView = 60;

		/// <summary>The enabled camera, on an active object, tagged MainCamera.</summary>
		public static Camera main => Engine.Enabled<Camera>().FirstOrDefault(c => c.gameObject.CompareTag("MainCamera"));

		public Ray ScreenPointToRay(Vector3 position)
		{
			float aspect = (float)Screen.width / Screen.height;
			float nx = position.x / Screen.width * 2 - 1, ny = position.y / Screen.height * 2 - 1;
			Quaternion r = transform.rotation;
			Vector3 right = r * Vector3.right, up = r * Vector3.up, forward = r * Vector3.forward;
			if (orthographic)
				return new Ray(transform.position + right * (nx * orthographicSize * aspect) + up * (ny * orthographicSize), forward);
			float tan = Mathf.Sin(fieldOfView * Mathf.Deg2Rad / 2) / Mathf.Cos(fieldOfView * Mathf.Deg2Rad / 2);
			return new Ray(transform.position, forward + right * (nx * tan * aspect) + up * (ny * tan));
		}
	}

	public static class Physics
	{
		/// <summary>The nearest enabled collider on the layers of the mask that the ray meets, by world bounds.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo,
			float maxDistance = Mathf.Infinity, int layerMask = -1)
		{
			hitInfo = new RaycastHit { distance = Mathf.Infinity };
			Vector3 d = direction.normalized;
			foreach (Collider c in Engine.Enabled<Collider>()) {
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				var (min, max) = c.WorldBounds();
				if (Hit(origin, d, min, max, out float t) && t <= maxDistance && t < hitInfo.distance)
					hitInfo = new RaycastHit { distance = t, collider = c };
			}
			return hitInfo.collider != null;
		}

		static bool Hit(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t)
		{
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			t = 0;
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(ds[i]) < 1e-8f) {
					if (os[i] < mins[i] || os[i] > maxs[i]) return false;
					continue;
				}
				float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			if (far < Math.Max(near, 0)) return false;
			t = Math.Max(near, 0);
			return true;
		}
	}

	public class Collider : Behaviour
	{
		public bool isTrigger;
		internal virtual Vector3 boxCenter => Vector3.zero;
		internal virtual Vector3 boxSize => Vector3.one;

		/// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent) {
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}

		internal (Vector3 min, Vector3 max) WorldBounds()
		{
			Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
			for (int i = 0; i < 8; i++) {
				Vector3 corner = boxCenter + Vector3.Scale(boxSize / 2, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1));
				Vector3 p = transform.TransformPoint(corner);
				min = Vector3.Min(min, p);
				max = Vector3.Max(max, p);
			}
			return (min, max);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		internal override Vector3 boxCenter => center;
		internal override Vector3 boxSize => size;
	}

	/// <summary>Its bounds are those of its object's mesh.</summary>
	public class MeshCollider : Collider
	{
		Vector3[] vertices => GetComponent<MeshFilter>().mesh.vertices;
		Vector3 min => vertices.Aggregate(Vector3.Min);
		Vector3 max => vertices.Aggregate(Vector3.Max);
		internal override Vector3 boxCenter => (min + max) / 2;
		internal override Vector3 boxSize => max - min;
	}

	public class Rigidbody : Component
	{
		public float mass = 1, drag, angularDrag = 0.05f;
		public bool useGravity = true, isKinematic;
	}

	public class Collision
	{
		/// <summary>The other side: its Rigidbody's object where it has one, else its collider's.</summary>
		public GameObject gameObject;

		internal Collision(Collider other)
		{
			gameObject = other.attachedRigidbody != null ? other.attachedRigidbody.gameObject : other.gameObject;
		}
	}

	public class ParticleSystem : Component
	{
		public float duration = 1;
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];

		/// <summary>Normals serve only a renderer, so there are none to compute.</summary>
		public void RecalculateNormals() { }
	}

	public class MeshFilter : Component
	{
		Mesh own;
		public Mesh mesh { get => own ??= new Mesh(); set => own = value; }
	}

	public class Shader : Object
	{
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;
		public Material(Shader shader) { this.shader = shader; }
	}

	public class LineRenderer : Behaviour
	{
		public Material material;
		Vector3[] positions = new Vector3[0];

		/// <summary>Only a renderer uses the colours, so they are not kept.</summary>
		public void SetColors(Color start, Color end) { }
		public void SetVertexCount(int count) => Array.Resize(ref positions, count);
		public void SetPosition(int index, Vector3 position) => positions[index] = position;
	}

	public class AudioClip : Object
	{
		public float length = 1;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public bool isPlaying { get; private set; }

		public void Play() => isPlaying = clip != null;
		public void PlayOneShot(AudioClip oneShot) => isPlaying = isPlaying || oneShot != null;
		public void Stop() => isPlaying = false;
	}
}
