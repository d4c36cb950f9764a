// Stand-in for Unity's serialization of scripts: a script's saved fields are never null (arrays and lists are
// empty, strings "", serializable classes made), and the data assets beside the program (.asset for a
// ScriptableObject, .prefab for a GameObject) are read in their plainest form, JSON of the saved fields.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	internal static class AssetSerializer
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };

		internal static bool IsSaved(FieldInfo f) => !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)
			&& (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

		static FieldInfo[] SavedFields(Type type) =>
			Ancestry(type).SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Where(IsSaved).ToArray();

		static System.Collections.Generic.IEnumerable<Type> Ancestry(Type t)
		{
			for (; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) yield return t;
		}

		// Unity saves a list or array only of elements it can save (no lists of lists, no plain classes): other ones stay null.
		static bool Saves(Type e) => (e.IsSerializable || typeof(Object).IsAssignableFrom(e) || e.Assembly == typeof(Object).Assembly) && !e.IsArray
			&& !(e.IsGenericType && e.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>));

		// Fills the null saved fields of a game script as Unity's serializer leaves them (the engine's own types keep theirs).
		internal static void FillDefaults(object o, int depth = 0)
		{
			if (o == null || o.GetType().Assembly == typeof(Object).Assembly || depth > 7) return;
			foreach (FieldInfo f in SavedFields(o.GetType()))
			{
				Type t = f.FieldType;
				if (t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.IsSerializable && t.Assembly != typeof(Object).Assembly)
				{ object s = f.GetValue(o); FillDefaults(s, depth + 1); f.SetValue(o, s); continue; } // a saved struct's classes are made too
				if (f.GetValue(o) != null) continue;
				if (t == typeof(string)) f.SetValue(o, "");
				else if (t.IsArray) { if (t.GetArrayRank() == 1 && Saves(t.GetElementType())) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0)); } // Unity saves no multidimensional arrays
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) { if (Saves(t.GetGenericArguments()[0])) f.SetValue(o, Activator.CreateInstance(t)); }
				else if (t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
				{
					object v = Activator.CreateInstance(t);
					FillDefaults(v, depth + 1);
					f.SetValue(o, v);
				}
			}
		}

		// Sets the saved fields named in a JSON object.
		static void Overwrite(object o, JsonElement json)
		{
			if (json.ValueKind != JsonValueKind.Object) return;
			FieldInfo[] fields = SavedFields(o.GetType());
			foreach (JsonProperty p in json.EnumerateObject())
				if (fields.FirstOrDefault(f => f.Name == p.Name) is FieldInfo f)
					f.SetValue(o, JsonSerializer.Deserialize(p.Value.GetRawText(), f.FieldType, options));
		}

		// A ScriptableObject asset: a JSON object of its saved fields.
		internal static ScriptableObject LoadAsset(string file, Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
				Overwrite(so, doc.RootElement);
			FillDefaults(so);
			ScriptableObject.Created(so);
			return so;
		}

		// A prefab: one component per line, its type name then optionally a JSON object of its saved fields; '#' starts a comment.
		// The object stands outside every scene, as an asset does, and is only a template for Instantiate.
		internal static GameObject LoadPrefab(string file)
		{
			var go = new GameObject(Path.GetFileNameWithoutExtension(file), false);
			foreach (string line in File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && l[0] != '#'))
			{
				int space = line.IndexOf(' ');
				string typeName = space < 0 ? line : line.Substring(0, space);
				Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName) ?? a.GetType("UnityEngine." + typeName)).FirstOrDefault(t => t != null)
					?? throw new InvalidDataException($"{file}: no component type {typeName}");
				var c = (Component)Activator.CreateInstance(type, true);
				if (space > 0)
					using (JsonDocument doc = JsonDocument.Parse(line.Substring(space + 1)))
						Overwrite(c, doc.RootElement);
				FillDefaults(c);
				go.Attach(c);
			}
			return go;
		}
	}
}
