// Stand-in for Unity's Instantiate: clones a hierarchy and points the clone's references to the
// original's own parts at the clone's parts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class Cloner
	{
		public static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			GameObject root = original is Component ? ((Component)original).gameObject : original as GameObject;
			// Any other object, such as a material, makes this stub throw; Unity's Instantiate
			// clones any Object, assets included.
			if (root == null)
				throw new ArgumentException("Only game objects and components can be instantiated here.");

			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CloneObjects(root, null, map);
			copy.name = root.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields(pair.Key, pair.Value, map);
			if (position.HasValue)
				copy.transform.position = position.Value;
			if (rotation.HasValue)
				copy.transform.rotation = rotation.Value;
			return map[original];
		}

		static GameObject CloneObjects(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name);
			go.active = source.active;
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.parentTransform = parent;
			if (parent != null)
				parent.children.Add(go.transform);
			// Only the local position and rotation are carried over; a clone made by Unity keeps
			// the source's scale as well.
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			foreach (Component c in source.components)
			{
				if (c is Transform)
					continue;
				Component added = go.AddComponent(c.GetType());
				map[c] = added;
			}
			foreach (Transform child in source.transform.children)
				CloneObjects(child.gameObject, go.transform, map);
			return go;
		}

		static void CopyFields(object source, object target, Dictionary<Object, Object> map)
		{
			for (Type t = source.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(target, Copy(f.GetValue(source), map));
		}

		static object Copy(object value, Dictionary<Object, Object> map)
		{
			if (value == null)
				return null;
			Object uo = value as Object;
			if (uo != null)
			{
				Object mapped;
				return map.TryGetValue(uo, out mapped) ? mapped : uo;
			}
			Type type = value.GetType();
			if (type.IsArray)
			{
				Array source = (Array)value;
				Array array = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
					array.SetValue(Copy(source.GetValue(i), map), i);
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
					list.Add(Copy(item, map));
				return list;
			}
			if (type.IsClass && type != typeof(string) && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type))
			{
				object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				CopyFields(value, copy, map);
				return copy;
			}
			return value;
		}
	}
}
