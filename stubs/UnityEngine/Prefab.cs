// Stand-in for Unity's prefab assets: reads the prefab views (Resources/**/*.prefab) into inert template trees.
//
// Prefab view format (UTF-8, one item per line; blank lines and lines starting with '#' are skipped):
//   Root                              a node: its path from the root, at the start of the line; the first node is the
//   Root/Panel active=false           root, and a node's parent is written before it. Optional attributes after
//   Root/Panel/Label tag=T layer=8    the path: active=true|false, tag=NAME, layer=NUMBER.
//     + UILabel                       a component added to the last node (the type by name, simple or full, from the
//                                     loaded assemblies); "+ Transform" stands for the node's own transform.
//       text = Hello\nworld           an indented "name = value" sets a field or settable property (public or not)
//       data.count = 3                of the last component; a dotted name reaches into a nested object.
// Values are parsed by the member's type: string (\n is a newline, "" is empty), bool, numbers (invariant),
// enums by name, Vector2/Vector3/Vector4/Color/Rect as numbers "1, 2, 3" (Quaternion as Euler angles x, y, z),
// @Root/Panel (that node, or its component of the member's type), @Root/Panel:UIButton (that component),
// res:UI/Other (Resources.Load of that path as the member's type), null; arrays and List<T>: elements separated by ';'.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	static class PrefabReader
	{
		static Dictionary<string, Type> types = new Dictionary<string, Type>();
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		internal static GameObject Read(string file)
		{
			var nodes = new Dictionary<string, GameObject>();
			var sets = new List<(object target, string member, string value)>();
			GameObject node = null, root = null;
			object comp = null;
			foreach (string raw in File.ReadAllLines(file))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line[0] == '#') continue;
				if (line[0] == '+')
				{
					string name = line.Substring(1).Trim();
					comp = name == "Transform" ? node.transform : node.Add(FindType(name));
				}
				else if (char.IsWhiteSpace(raw[0]))
				{
					int eq = line.IndexOf('=');
					sets.Add((comp, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim()));
				}
				else
				{
					Match m = Regex.Match(line, @"^(.*?)((?:\s+(?:active|tag|layer)=\S+)*)$");
					string path = m.Groups[1].Value;
					int slash = path.LastIndexOf('/');
					node = new GameObject(path.Substring(slash + 1), true);
					if (slash < 0) root = node;
					else
					{
						node.transform.parentT = nodes[path.Substring(0, slash)].transform;
						node.transform.parentT.children.Add(node.transform);
					}
					nodes[path] = node;
					comp = null;
					foreach (string a in m.Groups[2].Value.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
					{
						string[] kv = a.Split('=');
						if (kv[0] == "active") node.self = bool.Parse(kv[1]);
						else if (kv[0] == "tag") node.tag = kv[1];
						else node.layer = int.Parse(kv[1]);
					}
				}
			}
			foreach (var s in sets) Set(s.target, s.member, s.value, nodes);
			return root;
		}

		static Type FindType(string name)
		{
			if (types.TryGetValue(name, out Type t)) return t;
			foreach (bool loadReferences in new[] { false, true })
			{
				if (loadReferences)
					foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies().ToList())
						foreach (AssemblyName r in a.GetReferencedAssemblies()) try { Assembly.Load(r); } catch (IOException) { }
				t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types).FirstOrDefault(x => x.FullName == name || x.Name == name && typeof(Component).IsAssignableFrom(x));
				if (t != null) return types[name] = t;
			}
			throw new TypeLoadException("prefab view: no component type " + name);
		}

		static Type[] Types(Assembly a)
		{
			try { return a.GetTypes(); }
			catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); }
		}

		static void Set(object target, string member, string value, Dictionary<string, GameObject> nodes)
		{
			string[] parts = member.Split(new[] { '.' }, 2);
			FieldInfo f = null;
			PropertyInfo p = null;
			for (Type t = target.GetType(); t != null && f == null && p == null; t = t.BaseType)
			{
				f = t.GetField(parts[0], Members | BindingFlags.DeclaredOnly);
				p = f == null ? t.GetProperty(parts[0], Members | BindingFlags.DeclaredOnly) : null;
			}
			if (f == null && p == null) throw new MissingMemberException(target.GetType().Name, parts[0]);
			Type type = f?.FieldType ?? p.PropertyType;
			object v;
			if (parts.Length == 2)
			{
				v = (f != null ? f.GetValue(target) : p.GetValue(target)) ?? Activator.CreateInstance(type, true);
				Set(v, parts[1], value, nodes);
			}
			else v = Parse(value, type, nodes);
			if (f != null) f.SetValue(target, v); else p.SetValue(target, v);
		}

		static object Parse(string v, Type t, Dictionary<string, GameObject> nodes)
		{
			if (v == "null" && !t.IsValueType) return null;
			if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				var items = v.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(e => Parse(e.Trim(), et, nodes)).ToList();
				var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
				foreach (object i in items) list.Add(i);
				if (!t.IsArray) return list;
				Array a = Array.CreateInstance(et, list.Count);
				list.CopyTo(a, 0);
				return a;
			}
			if (t == typeof(string)) return v == "\"\"" ? "" : v.Replace("\\n", "\n");
			if (t == typeof(bool)) return bool.Parse(v);
			if (t.IsEnum) return Enum.Parse(t, v);
			if (t.IsPrimitive) return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
			if (typeof(Object).IsAssignableFrom(t))
			{
				if (v.StartsWith("res:")) return Resources.Load(v.Substring(4), t);
				string[] r = v.Substring(1).Split(':');
				GameObject g = nodes[r[0]];
				if (r.Length == 2) return g.comps.First(c => c.GetType().Name == r[1]);
				return t.IsAssignableFrom(typeof(GameObject)) ? g : (object)g.GetComponent(t);
			}
			float[] n = v.Trim('(', ')').Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
			if (t == typeof(Vector2)) return new Vector2(n[0], n[1]);
			if (t == typeof(Vector3)) return new Vector3(n[0], n[1], n[2]);
			if (t == typeof(Vector4)) return new Vector4(n[0], n[1], n[2], n[3]);
			if (t == typeof(Quaternion)) return Quaternion.Euler(n[0], n[1], n[2]);
			if (t == typeof(Color)) return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1);
			if (t == typeof(Rect)) return new Rect(n[0], n[1], n[2], n[3]);
			throw new FormatException("prefab view: cannot read a " + t.Name + " from " + v);
		}
	}
}
