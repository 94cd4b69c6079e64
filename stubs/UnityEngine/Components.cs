// Stand-in for Unity's built-in components (rendering, physics, animation, audio): they hold what is set and compute nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material[] sharedMaterials = new Material[0];
		public Bounds bounds;
		/// <summary>
		/// Unlike Unity, which hands each renderer its own copies, materials and material here give
		/// the shared materials themselves, so a change reaches every renderer that shares them.
		/// </summary>
		public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }
		public Material material
		{
			get { if (sharedMaterials.Length == 0) sharedMaterials = new[] { new Material((Shader)null) }; return sharedMaterials[0]; }
			set { if (sharedMaterials.Length == 0) sharedMaterials = new[] { value }; else sharedMaterials[0] = value; }
		}
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public Transform[] bones = new Transform[0];
		public Transform rootBone;
		public SkinQuality quality;
		public bool updateWhenOffscreen;
	}
	public class MeshFilter : Component
	{
		Mesh m;
		public Mesh mesh { get { return m ?? (m = new Mesh()); } set { m = value; } }
	}

	public class Collider : Component
	{
		public bool enabled = true, isTrigger;
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}
	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
		public Vector3 extents { get { return size / 2; } set { size = value * 2; } }
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); } }
	}
	// its box: the height along the axis of direction (0 x, 1 y, 2 z), the diameter across
	public class CapsuleCollider : Collider
	{
		public float radius = 0.5f, height = 2;
		public int direction = 1;
		public Vector3 center;
		public override Bounds bounds { get { float d = radius * 2; return new Bounds(transform.TransformPoint(center), Vector3.Scale(new Vector3(direction == 0 ? height : d, direction == 1 ? height : d, direction == 2 ? height : d), transform.lossyScale)); } }
	}
	// Move moves the transform (its position is the feet) and stops it on the top of a solid box it comes down on:
	// then it is grounded and its object hears OnControllerColliderHit; so it does, unstopped, on coming into a solid capsule's box.
	public class CharacterController : Collider
	{
		public Vector3 center, velocity;
		public float height = 2, radius = 0.5f;
		public bool isGrounded, detectCollisions = true;
		public override Bounds bounds { get { return new Bounds(transform.position + center, new Vector3(radius * 2, height, radius * 2)); } }
		public void Move(Vector3 motion)
		{
			Vector3 from = transform.position, to = from + motion;
			BoxCollider floor = null;
			if (motion.y <= 0)
				foreach (BoxCollider b in FindObjectsOfType(typeof(BoxCollider)))
				{
					Bounds f = b.bounds;
					if (b.enabled && !b.isTrigger && b.gameObject != gameObject && from.y >= f.max.y - 0.01f && to.y <= f.max.y
						&& to.x >= f.min.x && to.x <= f.max.x && to.z >= f.min.z && to.z <= f.max.z && (floor == null || f.max.y > floor.bounds.max.y))
						floor = b;
				}
			if (floor != null) to.y = floor.bounds.max.y;
			isGrounded = floor != null;
			transform.position = to;
			velocity = Time.deltaTime > 0 ? (to - from) / Time.deltaTime : Vector3.zero;
			if (floor != null)
				gameObject.SendMessage("OnControllerColliderHit", new ControllerColliderHit { collider = floor, point = to, normal = Vector3.up }, SendMessageOptions.DontRequireReceiver);
			Bounds was = new Bounds(from + center, new Vector3(radius * 2, height, radius * 2)), now = bounds;
			foreach (CapsuleCollider c in FindObjectsOfType(typeof(CapsuleCollider)))
				if (c.enabled && !c.isTrigger && c.gameObject != gameObject && now.Intersects(c.bounds) && !was.Intersects(c.bounds))
					gameObject.SendMessage("OnControllerColliderHit", new ControllerColliderHit { collider = c, point = Vector3.Max(c.bounds.min, Vector3.Min(c.bounds.max, now.center)), normal = -motion.normalized }, SendMessageOptions.DontRequireReceiver);
		}
	}
	public class ControllerColliderHit
	{
		public Collider collider;
		public Vector3 point, normal;
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
	}
	public class Rigidbody : Component
	{
		public bool useGravity = true, isKinematic, detectCollisions = true;
		public Vector3 velocity, angularVelocity, inertiaTensor;
		public Quaternion inertiaTensorRotation = Quaternion.identity;
		public float drag, angularDrag = 0.05f;
	}

	public class Camera : Behaviour
	{
		public Color backgroundColor;
		public int cullingMask = -1;
		/// <summary>
		/// Every point maps to the viewport or screen centre, keeping only its z, and
		/// ViewportToWorldPoint and ScreenPointToRay ignore their point, unlike Unity, which
		/// projects through the camera.
		/// </summary>
		public Vector3 WorldToViewportPoint(Vector3 p) { return new Vector3(0.5f, 0.5f, p.z); }
		public Vector3 ViewportToWorldPoint(Vector3 p) { return transform.position; }
		public Vector3 WorldToScreenPoint(Vector3 p) { return new Vector3(Screen.width / 2, Screen.height / 2, p.z); }
		public Ray ScreenPointToRay(Vector3 p) { return new Ray(transform.position, transform.forward); }
	}
	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1;
	}
	public class Projector : Behaviour { public float orthoGraphicSize = 10; }
	public class AudioListener : Behaviour { }
	public class AudioSource : Behaviour
	{
		public bool isPlaying;
		/// <summary>
		/// isPlaying is set here and never cleared, unlike Unity, which clears it when the clip
		/// ends or the source stops.
		/// </summary>
		public void Play() { isPlaying = true; }
	}
	public class Terrain : Component { }

	[Serializable] public class AnimationState
	{
		public AnimationClip clip;
		public string name;
		public bool enabled;
		public float speed = 1, normalizedTime;
		internal float time;
		internal WrapMode wrapMode;
	}

	// Clips play in time only: the playing state's time advances each frame, its events are sent as messages,
	// and a clip that does not loop ends (then the next queued one plays).
	public class Animation : Behaviour, IEnumerable
	{
		public WrapMode wrapMode;
		List<AnimationState> states = new List<AnimationState>();
		List<string> queue = new List<string>();
		internal string playing;

		internal void Tick()
		{
			AnimationState s = playing == null ? null : this[playing];
			if (s == null) { playing = null; return; }
			float from = s.time, len = Mathf.Max(s.clip.length, 1e-4f);
			s.time += Time.deltaTime * s.speed;
			foreach (AnimationEvent e in s.clip.events.ToList())
				if (e.time >= from && e.time < s.time)
					gameObject.SendMessage(e.functionName, null, e.messageOptions);
			if (s.time >= len && (s.wrapMode == WrapMode.Default ? wrapMode : s.wrapMode) == WrapMode.Loop) s.time %= len;
			s.normalizedTime = s.time / len;
			if (s.time >= len)
			{
				List<string> next = queue.ToList();
				Stop();
				if (next.Count > 0) { Play(next[0]); queue.AddRange(next.Skip(1)); }
			}
		}

		public AnimationState this[string name] { get { return states.FirstOrDefault(s => s.name == name); } }
		public bool isPlaying { get { return playing != null; } }
		public bool IsPlaying(string name) { return playing == name; }
		public void AddClip(AnimationClip clip, string newName) { RemoveClip(newName); states.Add(new AnimationState { clip = clip, name = newName, wrapMode = clip.wrapMode }); }
		public void RemoveClip(string name) { states.RemoveAll(s => s.name == name); }
		public void RemoveClip(AnimationClip clip) { states.RemoveAll(s => s.clip == clip); }
		public AnimationClip GetClip(string name) { return this[name]?.clip; }
		public int GetClipCount() { return states.Count; }
		public IEnumerator GetEnumerator() { return states.ToList().GetEnumerator(); }
		public bool Play(string name)
		{
			AnimationState s = this[name];
			if (s == null) return false;
			foreach (AnimationState o in states) o.enabled = o == s;
			s.time = s.normalizedTime = 0;
			playing = name;
			queue.Clear();
			return true;
		}
		/// <summary>
		/// The clip plays at once with no blending and fadeLength is ignored, unlike Unity, which
		/// fades the weights over that time.
		/// </summary>
		public void CrossFade(string name, float fadeLength) { Play(name); }
		/// <summary>
		/// The state returned is the clip's own state, unlike Unity, which makes a duplicate
		/// AnimationState for each queued play.
		/// </summary>
		public AnimationState PlayQueued(string name, QueueMode mode = QueueMode.CompleteOthers)
		{
			if (mode == QueueMode.PlayNow || playing == null) Play(name); else queue.Add(name);
			return this[name];
		}
		public AnimationState CrossFadeQueued(string name, float fadeLength, QueueMode mode = QueueMode.CompleteOthers) { return PlayQueued(name, mode); }
		void Stop() { playing = null; queue.Clear(); foreach (AnimationState s in states) s.enabled = false; }
	}

	// The Java class stands in as a C# class of the same full name (stubs/Plugins); its static methods are called by name.
	public class AndroidJavaClass : IDisposable
	{
		readonly Type type;
		public AndroidJavaClass(string className) { type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null); }
		public T CallStatic<T>(string method, params object[] args) { return type == null ? default(T) : (T)type.GetMethod(method).Invoke(null, args); }
		public void Dispose() { }
	}
}
