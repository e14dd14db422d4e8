// Part of the stand-in for the Unity engine's Object.Instantiate and its serializer: copies an object or a hierarchy,
// pointing references inside the copy at the copy (not the engine's code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	internal static class Cloner
	{
		private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private const int MaxDepth = 10;
		private static readonly Assembly s_Engine = typeof(Object).Assembly;
		private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		internal static Object Instantiate(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject source = original as GameObject;
			if (original is Component)
			{
				source = ((Component)original).m_GameObject;
			}
			if (source == null)
			{
				Object copy = CloneInstance(original);
				CopyFields(original, copy, map, 0);
				copy.name = original.name + "(Clone)";
				return copy;
			}

			GameObject root = CloneTree(source, map);
			foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, map, 0);
				}
			}
			root.name = source.name + "(Clone)";
			Transform t = root.m_Transform;
			if (placed)
			{
				t.m_LocalPosition = position;
				t.m_LocalRotation = rotation;
			}
			else
			{
				t.m_LocalPosition = source.m_Transform.position;
				t.m_LocalRotation = source.m_Transform.rotation;
			}
			SceneData scene = parent != null && parent.m_GameObject.m_Scene != null ? parent.m_GameObject.m_Scene : SceneManager.SceneForNewObjects;
			if (Player.s_PrefabBuildDepth > 0)
			{
				scene = null;
			}
			if (scene != null)
			{
				root.SetSceneRecursive(scene);
			}
			if (parent != null)
			{
				t.SetParent(parent, true);
			}
			Player.Refresh(root);
			return map[original];
		}

		private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(true);
			go.name = source.name;
			go.tag = source.tag;
			go.layer = source.layer;
			go.hideFlags = source.hideFlags;
			go.m_ActiveSelf = source.m_ActiveSelf;
			map[source] = go;
			foreach (Component c in source.m_Components)
			{
				Component copy;
				Transform st = c as Transform;
				if (st != null)
				{
					// A RectTransform copy here takes only the size delta, on top of the position,
					// rotation and scale set below, whereas Unity's copy keeps every RectTransform
					// property, such as anchors and pivot.
					Transform t = st is RectTransform ? new RectTransform { m_SizeDelta = ((RectTransform)st).m_SizeDelta } : new Transform();
					t.m_LocalPosition = st.m_LocalPosition;
					t.m_LocalRotation = st.m_LocalRotation;
					t.m_LocalScale = st.m_LocalScale;
					go.m_Transform = t;
					copy = t;
				}
				else
				{
					copy = (Component)CloneInstance(c);
					copy.m_Awake = false;
					copy.m_Enabled = false;
					copy.m_Started = false;
					copy.m_Dying = false;
					Behaviour b = c as Behaviour;
					if (b != null)
					{
						((Behaviour)copy).m_EnabledSelf = b.m_EnabledSelf;
					}
				}
				copy.hideFlags = c.hideFlags;
				go.AttachComponent(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.m_Transform.m_Children)
			{
				GameObject childCopy = CloneTree(child.m_GameObject, map);
				childCopy.m_Transform.m_Parent = go.m_Transform;
				go.m_Transform.m_Children.Add(childCopy.m_Transform);
			}
			return go;
		}

		// A script class is built by its constructor, as the engine's serializer does, and gets the
		// serialized fields copied; an engine class is copied whole but for its [NonSerialized] fields.
		private static Object CloneInstance(Object original)
		{
			Type type = original.GetType();
			if (type.Assembly != s_Engine)
			{
				return (Object)Activator.CreateInstance(type, true);
			}
			Object copy = (Object)RuntimeHelpers.GetUninitializedObject(type);
			foreach (FieldInfo f in AllFields(type))
			{
				if (!f.IsDefined(typeof(NonSerializedAttribute), false))
				{
					f.SetValue(copy, f.GetValue(original));
				}
			}
			copy.Register();
			return copy;
		}

		// Instance fields below the core classes (Object, Component, Behaviour, MonoBehaviour, ScriptableObject).
		private static FieldInfo[] AllFields(Type type)
		{
			FieldInfo[] fields;
			if (!s_Fields.TryGetValue(type, out fields))
			{
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && !IsCoreType(t); t = t.BaseType)
				{
					list.AddRange(t.GetFields(Flags));
				}
				fields = list.ToArray();
				s_Fields[type] = fields;
			}
			return fields;
		}

		private static bool IsCoreType(Type t)
		{
			return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(ValueType);
		}

		private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in AllFields(source.GetType()))
			{
				if ((f.DeclaringType.Assembly == s_Engine && !f.IsDefined(typeof(NonSerializedAttribute), false)) || IsSerialized(f))
				{
					f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
				}
			}
			if (target.GetType().Assembly != s_Engine)
			{
				FillDefaults(target, depth);
			}
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null)
			{
				return null;
			}
			Object obj = value as Object;
			if (obj != null)
			{
				Object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			Type type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || value is string || depth >= MaxDepth)
			{
				return value;
			}
			Array array = value as Array;
			if (array != null)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				}
				return copy;
			}
			if (IsList(type))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					list.Add(CopyValue(item, map, depth + 1));
				}
				return list;
			}
			if (type.IsValueType || IsSerializableClass(type))
			{
				object copy = type.IsValueType ? value : New(type);
				if (type.IsValueType && !HasReferences(type))
				{
					return value;
				}
				CopyFields(value, copy, map, depth + 1);
				return copy;
			}
			return value;
		}

		private static bool HasReferences(Type type)
		{
			foreach (FieldInfo f in AllFields(type))
			{
				if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && (!f.FieldType.IsValueType || HasReferences(f.FieldType)))
				{
					return true;
				}
			}
			return false;
		}

		private static object New(Type type)
		{
			if (type.GetConstructor(Flags & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null)
			{
				return Activator.CreateInstance(type, true);
			}
			return RuntimeHelpers.GetUninitializedObject(type);
		}

		private static bool IsList(Type type)
		{
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
		}

		private static bool IsSerializableClass(Type type)
		{
			return type.IsClass && !type.IsAbstract && !typeof(Delegate).IsAssignableFrom(type) && !typeof(Object).IsAssignableFrom(type)
				&& type.IsDefined(typeof(SerializableAttribute), false) && !IsSystemType(type);
		}

		private static bool IsSystemType(Type type)
		{
			return type.Namespace != null && (type.Namespace == "System" || type.Namespace.StartsWith("System."));
		}

		// A field the engine's serializer would keep: public or [SerializeField], of a type it can store.
		private static bool IsSerialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
			{
				return false;
			}
			return IsSerializableType(f.FieldType, false);
		}

		private static bool IsSerializableType(Type type, bool element)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
			{
				return true;
			}
			if (type.IsArray)
			{
				return !element && type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType(), true);
			}
			if (IsList(type))
			{
				return !element && IsSerializableType(type.GetGenericArguments()[0], true);
			}
			if (type.IsValueType)
			{
				return type.Assembly == s_Engine || (type.IsDefined(typeof(SerializableAttribute), false) && !IsSystemType(type));
			}
			return IsSerializableClass(type);
		}

		// The engine's serializer never leaves a serialized array, list, string or serializable class of a
		// script null: new scripts get empty ones.
		internal static void FillSerializedDefaults(object target)
		{
			if (target.GetType().Assembly != s_Engine)
			{
				FillDefaults(target, 0);
			}
		}

		private static void FillDefaults(object target, int depth)
		{
			if (depth >= MaxDepth)
			{
				return;
			}
			foreach (FieldInfo f in AllFields(target.GetType()))
			{
				if (f.DeclaringType.Assembly == s_Engine || !IsSerialized(f))
				{
					continue;
				}
				Type type = f.FieldType;
				object value = f.GetValue(target);
				if (value == null)
				{
					if (type == typeof(string))
					{
						value = "";
					}
					else if (type.IsArray)
					{
						value = Array.CreateInstance(type.GetElementType(), 0);
					}
					else if (IsList(type))
					{
						value = Activator.CreateInstance(type);
					}
					else if (IsSerializableClass(type))
					{
						value = New(type);
						FillDefaults(value, depth + 1);
					}
					f.SetValue(target, value);
				}
				else if (IsSerializableClass(type) && value.GetType().Assembly != s_Engine)
				{
					FillDefaults(value, depth + 1);
				}
			}
		}
	}
}
