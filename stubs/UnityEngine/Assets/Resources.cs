// Stand-in for Unity's UnityEngine.Resources: reads the assets of src/Assets/Resources (copied
// beside the program) from one plain JSON form, documented in stubs/UnityEngine/README.md.
// A ScriptableObject is its type and field values; a prefab is a tree of named GameObjects with
// their components and field values; a field refers to an object of the same prefab by path
// ("$ref") or to another asset ("$asset"). Art that has no file (textures, sprites, materials,
// sounds...) loads as a blank placeholder object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Assets are read from JSON files under RootPath and cached by path, so a repeated Load gives
	/// the same object. Unlike Unity, which returns null when no asset is at the path, Load here
	/// gives a blank object for a missing art type such as a texture or sound; the same object
	/// comes back for the same path and type.
	/// </summary>
	public class TextAsset : Object
	{
		public TextAsset(string aText)
		{
			text = aText;
		}

		public string text { get; private set; }

		// As in Unity, a text asset reads as its text.
		public override string ToString()
		{
			return text;
		}
	}

	public static class Resources
	{
		private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
		private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
		private static string s_Root;

		public static string RootPath
		{
			get { return s_Root ?? (s_Root = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources")); }
			set { s_Root = value; s_Loaded.Clear(); }
		}

		#region Loading

		public static T Load<T>(string aPath) where T : Object
		{
			return (T)Load(aPath, typeof(T));
		}

		public static Object Load(string aPath, Type aType)
		{
			aPath = aPath.Replace('\\', '/').Trim('/');
			if (aType == typeof(TextAsset))
			{
				foreach (string extension in new[] { ".txt", ".json", ".bytes", ".xml", ".csv" })
				{
					string file = Path.Combine(RootPath, aPath + extension);
					if (File.Exists(file))
					{
						return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(aPath) };
					}
				}
				return null;
			}
			Object asset = LoadAsset(aPath);
			if (asset == null)
			{
				return IsArt(aType) ? Placeholder(aPath, aType) : null;
			}
			return AsType(asset, aType);
		}

		public static T[] LoadAll<T>(string aPath) where T : Object
		{
			return LoadAll(aPath, typeof(T)).Cast<T>().ToArray();
		}

		public static Object[] LoadAll(string aPath, Type aType)
		{
			string folder = Path.Combine(RootPath, aPath.Replace('\\', '/').Trim('/'));
			List<Object> found = new List<Object>();
			if (!Directory.Exists(folder))
			{
				return found.ToArray();
			}
			// Only .json files are searched here, each read as a prefab or object. Unlike Unity,
			// LoadAll never returns the .txt, .bytes, .xml and .csv files that Load reads as
			// TextAsset, and it makes no blank placeholder for missing art.
			foreach (string file in Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
			{
				string relative = Path.GetRelativePath(RootPath, file).Replace('\\', '/');
				Object asset = AsType(LoadAsset(relative.Substring(0, relative.Length - ".json".Length)), aType);
				if (asset != null)
				{
					found.Add(asset);
				}
			}
			return found.ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Unlike Unity, which unloads assets that nothing refers to, this stub frees nothing.
			// Every loaded asset stays cached, and the operation it returns is already done.
			return new AsyncOperation { isDone = true };
		}

		private static Object AsType(Object aAsset, Type aType)
		{
			if (aAsset == null || aType.IsInstanceOfType(aAsset))
			{
				return aAsset;
			}
			GameObject go = aAsset as GameObject;
			return go != null && typeof(Component).IsAssignableFrom(aType) ? go.GetComponent(aType) : null;
		}

		private static bool IsArt(Type aType)
		{
			return aType.Assembly == typeof(Object).Assembly && !typeof(GameObject).IsAssignableFrom(aType) && !typeof(Component).IsAssignableFrom(aType)
				&& !typeof(ScriptableObject).IsAssignableFrom(aType) && aType != typeof(Object) && !aType.IsAbstract;
		}

		private static Object Placeholder(string aPath, Type aType)
		{
			string key = aPath + "|" + aType.FullName;
			Object placeholder;
			if (!s_Loaded.TryGetValue(key, out placeholder))
			{
				placeholder = (Object)Cloner.CreateInstance(aType);
				placeholder.name = Path.GetFileName(aPath);
				s_Loaded[key] = placeholder;
			}
			return placeholder;
		}

		private static Object LoadAsset(string aPath)
		{
			Object asset;
			if (s_Loaded.TryGetValue(aPath, out asset))
			{
				return asset;
			}
			string file = Path.Combine(RootPath, aPath + ".json");
			if (!File.Exists(file))
			{
				return null;
			}
			using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
			{
				asset = new AssetReader(aPath).Read(document.RootElement);
			}
			s_Loaded[aPath] = asset;
			return asset;
		}

		#endregion

		#region Types

		// Finds a type by its full or short name in the program's assemblies.
		public static Type FindType(string aName)
		{
			Type type;
			if (s_Types.TryGetValue(aName, out type))
			{
				return type;
			}
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types.Where(t => t != null).ToArray();
				}
				type = types.FirstOrDefault(t => t.FullName == aName) ?? types.FirstOrDefault(t => t.Name == aName && t.IsSubclassOf(typeof(Object))) ?? type;
				if (type != null && type.FullName == aName)
				{
					break;
				}
			}
			if (type == null)
			{
				throw new ArgumentException("Resources: unknown type " + aName);
			}
			s_Types[aName] = type;
			return type;
		}

		#endregion

		// Builds one asset from its JSON: the objects first, then the field values, so that a
		// reference may name any object of the prefab.
		private class AssetReader
		{
			private readonly string m_Path;
			private readonly Dictionary<string, GameObject> m_Objects = new Dictionary<string, GameObject>();
			private readonly List<KeyValuePair<object, JsonElement>> m_PendingFields = new List<KeyValuePair<object, JsonElement>>();

			public AssetReader(string aPath)
			{
				m_Path = aPath;
			}

			public Object Read(JsonElement aRoot)
			{
				string typeName = aRoot.TryGetProperty("type", out JsonElement typeElement) ? typeElement.GetString() : "GameObject";
				Object asset;
				if (typeName == "GameObject")
				{
					bool wasBuilding = PlayerLoop.s_BuildingAsset;
					PlayerLoop.s_BuildingAsset = true;
					try
					{
						asset = ReadGameObject(aRoot, string.Empty, null);
					}
					finally
					{
						PlayerLoop.s_BuildingAsset = wasBuilding;
					}
				}
				else
				{
					asset = (Object)Cloner.CreateInstance(FindType(typeName));
					Cloner.FillSerializedDefaults(asset);
					asset.name = Path.GetFileName(m_Path);
					if (aRoot.TryGetProperty("fields", out JsonElement fields))
					{
						m_PendingFields.Add(new KeyValuePair<object, JsonElement>(asset, fields));
					}
				}
				s_Loaded[m_Path] = asset;
				foreach (KeyValuePair<object, JsonElement> pending in m_PendingFields)
				{
					SetFields(pending.Key, pending.Value);
				}
				if (asset is ScriptableObject scriptable)
				{
					Messages.SendScriptable(scriptable, "OnEnable");
				}
				return asset;
			}

			private GameObject ReadGameObject(JsonElement aElement, string aPath, Transform aParent)
			{
				string name = aElement.TryGetProperty("name", out JsonElement nameElement) ? nameElement.GetString() : Path.GetFileName(m_Path);
				GameObject go = new GameObject(name);
				m_Objects[aPath] = go;
				if (aParent != null)
				{
					go.transform.Reparent(aParent, false);
				}
				JsonElement value;
				if (aElement.TryGetProperty("active", out value))
				{
					go.m_ActiveSelf = value.GetBoolean();
				}
				if (aElement.TryGetProperty("tag", out value))
				{
					go.tag = value.GetString();
				}
				if (aElement.TryGetProperty("layer", out value))
				{
					go.layer = value.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(value.GetString()) : value.GetInt32();
				}
				if (aElement.TryGetProperty("position", out value))
				{
					go.transform.localPosition = (Vector3)ReadValue(value, typeof(Vector3));
				}
				if (aElement.TryGetProperty("rotation", out value))
				{
					go.transform.localRotation = Quaternion.Euler((Vector3)ReadValue(value, typeof(Vector3)));
				}
				if (aElement.TryGetProperty("scale", out value))
				{
					go.transform.localScale = (Vector3)ReadValue(value, typeof(Vector3));
				}
				if (aElement.TryGetProperty("components", out value))
				{
					foreach (JsonElement componentElement in value.EnumerateArray())
					{
						Type type = FindType(componentElement.GetProperty("type").GetString());
						Component component = go.AddComponentWithoutMessages(type);
						if (component is Behaviour behaviour && componentElement.TryGetProperty("enabled", out JsonElement enabled))
						{
							behaviour.enabled = enabled.GetBoolean();
						}
						if (componentElement.TryGetProperty("fields", out JsonElement fields))
						{
							m_PendingFields.Add(new KeyValuePair<object, JsonElement>(component, fields));
						}
					}
				}
				if (aElement.TryGetProperty("children", out value))
				{
					foreach (JsonElement child in value.EnumerateArray())
					{
						string childName = child.GetProperty("name").GetString();
						ReadGameObject(child, aPath.Length == 0 ? childName : aPath + "/" + childName, go.transform);
					}
				}
				return go;
			}

			private void SetFields(object aTarget, JsonElement aFields)
			{
				List<FieldInfo> fields = Cloner.SerializedFields(aTarget.GetType()).ToList();
				foreach (JsonProperty property in aFields.EnumerateObject())
				{
					FieldInfo field = fields.FirstOrDefault(f => f.Name == property.Name)
						?? fields.FirstOrDefault(f => f.GetCustomAttributes<Serialization.FormerlySerializedAsAttribute>().Any(a => a.oldName == property.Name));
					PropertyInfo settable = field == null ? aTarget.GetType().GetProperty(property.Name) : null;
					if (field != null)
					{
						field.SetValue(aTarget, ReadValue(property.Value, field.FieldType));
					}
					else if (settable != null && settable.CanWrite)
					{
						settable.SetValue(aTarget, ReadValue(property.Value, settable.PropertyType));
					}
					else
					{
						throw new InvalidDataException("Resources/" + m_Path + ": " + aTarget.GetType().Name + " has no serialized field " + property.Name);
					}
				}
			}

			private object ReadValue(JsonElement aElement, Type aType)
			{
				if (aElement.ValueKind == JsonValueKind.Null)
				{
					return aType.IsValueType ? Activator.CreateInstance(aType) : null;
				}
				if (typeof(Object).IsAssignableFrom(aType))
				{
					return ReadReference(aElement, aType);
				}
				if (aType == typeof(string))
				{
					return aElement.GetString();
				}
				if (aType == typeof(bool))
				{
					return aElement.ValueKind == JsonValueKind.Number ? aElement.GetInt32() != 0 : aElement.GetBoolean();
				}
				if (aType.IsEnum)
				{
					return aElement.ValueKind == JsonValueKind.String ? Enum.Parse(aType, aElement.GetString()) : Enum.ToObject(aType, aElement.GetInt64());
				}
				if (aType.IsPrimitive || aType == typeof(decimal))
				{
					return Convert.ChangeType(aElement.GetDouble(), aType, CultureInfo.InvariantCulture);
				}
				if (aType == typeof(Vector2) || aType == typeof(Vector3) || aType == typeof(Color) || aType == typeof(Quaternion) || aType == typeof(Rect) || aType == typeof(Color32))
				{
					return ReadVector(aElement, aType);
				}
				if (aType.IsArray)
				{
					Type elementType = aType.GetElementType();
					JsonElement[] items = aElement.EnumerateArray().ToArray();
					Array array = Array.CreateInstance(elementType, items.Length);
					for (int i = 0; i < items.Length; ++i)
					{
						array.SetValue(ReadValue(items[i], elementType), i);
					}
					return array;
				}
				if (aType.IsGenericType && aType.GetGenericTypeDefinition() == typeof(List<>))
				{
					Type elementType = aType.GetGenericArguments()[0];
					IList list = (IList)Activator.CreateInstance(aType);
					foreach (JsonElement item in aElement.EnumerateArray())
					{
						list.Add(ReadValue(item, elementType));
					}
					return list;
				}
				object instance = Cloner.CreateInstance(aType);
				Cloner.FillSerializedDefaults(instance);
				SetFields(instance, aElement);
				return instance;
			}

			private static object ReadVector(JsonElement aElement, Type aType)
			{
				float[] values = new float[4];
				string[] names = aType == typeof(Color) || aType == typeof(Color32) ? new[] { "r", "g", "b", "a" } : aType == typeof(Rect) ? new[] { "x", "y", "width", "height" } : new[] { "x", "y", "z", "w" };
				if (aType == typeof(Color) || aType == typeof(Color32) || aType == typeof(Quaternion))
				{
					values[3] = aType == typeof(Color32) ? 255f : 1f;
				}
				if (aElement.ValueKind == JsonValueKind.Array)
				{
					int i = 0;
					foreach (JsonElement item in aElement.EnumerateArray())
					{
						values[i++] = item.GetSingle();
					}
				}
				else
				{
					for (int i = 0; i < 4; ++i)
					{
						if (aElement.TryGetProperty(names[i], out JsonElement item))
						{
							values[i] = item.GetSingle();
						}
					}
				}
				if (aType == typeof(Vector2)) return new Vector2(values[0], values[1]);
				if (aType == typeof(Vector3)) return new Vector3(values[0], values[1], values[2]);
				if (aType == typeof(Quaternion)) return new Quaternion(values[0], values[1], values[2], values[3]);
				if (aType == typeof(Rect)) return new Rect(values[0], values[1], values[2], values[3]);
				if (aType == typeof(Color32)) return new Color32((byte)values[0], (byte)values[1], (byte)values[2], (byte)values[3]);
				return new Color(values[0], values[1], values[2], values[3]);
			}

			private Object ReadReference(JsonElement aElement, Type aType)
			{
				if (aElement.ValueKind == JsonValueKind.String)
				{
					return Load(aElement.GetString(), aType);
				}
				Type wanted = aElement.TryGetProperty("$type", out JsonElement typeElement) ? FindType(typeElement.GetString()) : aType;
				if (aElement.TryGetProperty("$asset", out JsonElement assetElement))
				{
					return Load(assetElement.GetString(), wanted);
				}
				GameObject go;
				string path = aElement.GetProperty("$ref").GetString();
				if (!m_Objects.TryGetValue(path, out go))
				{
					throw new InvalidDataException("Resources/" + m_Path + ": no object at " + path);
				}
				return wanted == typeof(GameObject) || wanted == typeof(Object) ? (Object)go : go.GetComponent(wanted);
			}
		}
	}
}
