// Stand-in for Unity's assets (textures, materials, meshes, clips, text, asset bundles) and Resources: they hold what is set and draw nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] data = new byte[0];
		public byte[] bytes { get { return data; } }
		public string text { get { return Encoding.UTF8.GetString(data); } }
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		/// <summary>
		/// SetPixel and Apply do nothing here, unlike Unity, which stores the pixel and uploads the
		/// texture, so no pixel is ever kept.
		/// </summary>
		public void SetPixel(int x, int y, Color color) { }
		public void Apply() { }
		/// <summary>
		/// Any non-empty data counts as loaded, and nothing is decoded and the size is not changed,
		/// unlike Unity, which decodes the PNG or JPG and resizes the texture to it.
		/// </summary>
		public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
		// a PNG of the texture's size; the stand-in keeps no pixels, so they are blank
		public byte[] EncodeToPNG()
		{
			MemoryStream rows = new MemoryStream();
			using (var z = new System.IO.Compression.ZLibStream(rows, System.IO.Compression.CompressionLevel.Optimal, true))
				for (int y = 0; y < height; y++) z.Write(new byte[1 + width * 4]);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			Chunk(png, "IHDR", BigEndian(width).Concat(BigEndian(height)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
			Chunk(png, "IDAT", rows.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			uint crc = 0xFFFFFFFF;
			foreach (byte b in body) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ ((crc & 1) * 0xEDB88320); }
			s.Write(BigEndian(data.Length));
			s.Write(body);
			s.Write(BigEndian((int)~crc));
		}
		static byte[] BigEndian(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		bool created;
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
		public bool IsCreated() { return created; }
		public bool Create() { return created = true; }
		public void Release() { created = false; }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new Shader here, unlike Unity, which returns null for a shader it
		/// cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Shader shader;
		public Texture mainTexture;
		Dictionary<string, object> props = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; }
		public void SetColor(string prop, Color c) { props[prop] = c; }
		public Color GetColor(string prop) { return props.TryGetValue(prop, out object c) ? (Color)c : Color.white; }
		public void SetTexture(string prop, Texture t) { props[prop] = t; if (prop == "_MainTex") mainTexture = t; }
		public void SetTextureOffset(string prop, Vector2 offset) { props[prop + "_ST"] = offset; }
		public void CopyPropertiesFromMaterial(Material m) { shader = m.shader; mainTexture = m.mainTexture; props = new Dictionary<string, object>(m.props); }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];
		public Bounds bounds;
		public void Clear() { vertices = normals = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; }
		/// <summary>
		/// The normals are only reset to zero vectors, one per vertex, unlike Unity, which computes
		/// them from the triangles.
		/// </summary>
		public void RecalculateNormals() { normals = new Vector3[vertices.Length]; }
		public void RecalculateBounds()
		{
			bounds = vertices.Length == 0 ? new Bounds() : new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) bounds.Encapsulate(v);
		}
		public void Optimize() { }
	}

	public class AudioClip : Object { }

	public sealed class AnimationEvent
	{
		public float time;
		public string functionName;
		public SendMessageOptions messageOptions;
	}

	public class AnimationClip : Object
	{
		public float length = 1;
		public WrapMode wrapMode;
		internal List<AnimationEvent> events = new List<AnimationEvent>();
		public void AddEvent(AnimationEvent e) { events.Add(e); }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		public bool isDone { get { return done; } }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset;
	}

	public class AssetBundle : Object
	{
		public Object mainAsset;
		/// <summary>
		/// The request is done at once and, where Resources has no such asset, holds a placeholder,
		/// unlike Unity, which completes later and gives a null asset for a missing name.
		/// </summary>
		public AssetBundleRequest LoadAsync(string name, Type type) { return new AssetBundleRequest { asset = Resources.Load("AssetBundles/" + name, type) ?? Resources.Placeholder(name, type), done = true }; }
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public static class Resources
	{
		static Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type type)
		{
			string key = path + "|" + type.FullName;
			if (cache.TryGetValue(key, out Object cached)) return cached;
			// names match regardless of case, as in Unity
			string file = Path.Combine(AppContext.BaseDirectory, "Resources");
			string[] parts = path.Split('/');
			foreach (string dir in parts.Take(parts.Length - 1))
				if ((file = Directory.Exists(file) ? Directory.GetDirectories(file).FirstOrDefault(d => string.Equals(Path.GetFileName(d), dir, StringComparison.OrdinalIgnoreCase)) : null) == null) return null;
			file = Directory.Exists(file) ? Directory.GetFiles(file).OrderBy(f => f).FirstOrDefault(f => !f.EndsWith(".meta") && string.Equals(Path.GetFileNameWithoutExtension(f), parts.Last(), StringComparison.OrdinalIgnoreCase)) : null;
			if (file == null) return null;
			Object o;
			string ext = Path.GetExtension(file).ToLowerInvariant();
			if (ext == ".prefab" && type.IsAssignableFrom(typeof(GameObject))) o = PrefabReader.Read(file);
			else if (ext == ".prefab" && typeof(Component).IsAssignableFrom(type)) o = PrefabReader.Read(file).GetComponent(type);
			else if ((ext == ".txt" || ext == ".bytes") && type.IsAssignableFrom(typeof(TextAsset)))
				o = new TextAsset { name = Path.GetFileName(path), data = File.ReadAllBytes(file) };
			else o = Placeholder(Path.GetFileName(path), type);
			return cache[key] = o;
		}

		// a blank asset of the asked kind (textures for the generic Object, materials with a blank texture), named after the asset
		internal static Object Placeholder(string name, Type type)
		{
			Object o;
			if (type == typeof(Object) || type == typeof(Texture) || type == typeof(Texture2D)) o = new Texture2D(1, 1);
			else if (type == typeof(GameObject)) o = new GameObject(name, true);
			else if (typeof(Component).IsAssignableFrom(type)) o = new GameObject(name, true).Add(type);
			else if (type == typeof(Material)) o = new Material((Shader)null) { mainTexture = new Texture2D(1, 1) { name = Path.GetFileName(name) } };
			else o = (Object)Activator.CreateInstance(type, true);
			o.name = Path.GetFileName(name);
			return o;
		}

		public static Object[] FindObjectsOfTypeAll(Type type) { return Engine.Find(type, true); }
		/// <summary>
		/// Nothing is unloaded and the operation is done at once, unlike Unity, which frees unused
		/// assets over time.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { done = true }; }
	}
}
