// Stand-in for Unity's prefab assets: reads the prefab views (Resources/**/*.prefab) into inert template trees.
//
// Prefab view format (UTF-8, one item per line; blank lines and lines starting with '#' are skipped):
//   Root                              a node: its path from the root, at the start of the line; the first node is the
//   Root/Panel active=false           root, and a node's parent is written before it; active=false makes it inactive,
//   Root/Back tag=Background          tag=NAME gives it that tag (before active=false when both are written).
//     + UILabel                       a component added to the last node (the component type by its simple name).
//       text = Hello                  an indented "name = value" sets a public field of the last component.
// A '/' within a node's name is written \/ ("Root/btn_coin\/gem"), as `tap` and Transform.Find take it too.
// Values are parsed by the field's type: string, enum by name, number or bool, @Root/Panel (that node, or its component of the
// field's type), @Root/Panel:UIButton (that component); arrays and List<T>: elements separated by ';' (none: empty).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	static class PrefabReader
	{
		static Dictionary<string, Type> types = new Dictionary<string, Type>();

		internal static GameObject Read(string file)
		{
			var nodes = new Dictionary<string, GameObject>();
			var sets = new List<(Component target, string field, string value)>();
			GameObject node = null, root = null;
			Component comp = null;
			foreach (string raw in File.ReadAllLines(file))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line[0] == '#') continue;
				if (line[0] == '+') comp = node.Add(FindType(line.Substring(1).Trim()));
				else if (char.IsWhiteSpace(raw[0]))
				{
					int eq = line.IndexOf('=');
					sets.Add((comp, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim()));
				}
				else
				{
					bool active = !line.EndsWith(" active=false");
					string path = active ? line : line.Substring(0, line.Length - " active=false".Length);
					int tagAt = path.IndexOf(" tag=");
					string tag = tagAt < 0 ? "Untagged" : path.Substring(tagAt + 5);
					if (tagAt >= 0) path = path.Substring(0, tagAt);
					int slash = path.LastIndexOf('/');
					while (slash > 0 && path[slash - 1] == '\\') slash = path.LastIndexOf('/', slash - 2);
					node = new GameObject(path.Substring(slash + 1).Replace("\\/", "/"), true) { self = active, tag = tag };
					if (slash < 0) root = node;
					else
					{
						node.transform.parentT = nodes[path.Substring(0, slash)].transform;
						node.transform.parentT.children.Add(node.transform);
					}
					nodes[path] = node;
				}
			}
			foreach (var s in sets)
			{
				FieldInfo f = s.target.GetType().GetField(s.field) ?? throw new MissingFieldException(s.target.GetType().Name, s.field);
				f.SetValue(s.target, Parse(s.value, f.FieldType, nodes));
			}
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
				t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types).FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
				if (t != null) return types[name] = t;
			}
			throw new TypeLoadException("prefab view: no component type " + name);
		}

		static Type[] Types(Assembly a)
		{
			try { return a.GetTypes(); }
			catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); }
		}

		static object Parse(string v, Type t, Dictionary<string, GameObject> nodes)
		{
			if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
				foreach (string e in v.Split(';', StringSplitOptions.RemoveEmptyEntries)) list.Add(Parse(e.Trim(), et, nodes));
				if (!t.IsArray) return list;
				Array a = Array.CreateInstance(et, list.Count);
				list.CopyTo(a, 0);
				return a;
			}
			if (t == typeof(string)) return v;
			if (t.IsEnum) return Enum.Parse(t, v);
			if (t.IsPrimitive) return Convert.ChangeType(v, t, System.Globalization.CultureInfo.InvariantCulture);
			string[] r = v.Substring(1).Split(':');
			GameObject g = nodes[r[0]];
			if (r.Length == 2) return g.comps.First(c => c.GetType().Name == r[1]);
			return t.IsAssignableFrom(typeof(GameObject)) ? g : (object)g.GetComponent(t);
		}
	}
}
