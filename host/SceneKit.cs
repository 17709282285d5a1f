using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// What the host does in place of Unity's scene files and serializer: makes objects, and fills every
/// field a scene leaves to the serializer (a [Serializable] class gets an instance, a control or
/// object field a new scene object, a behaviour field the scene's behaviour of that type).
/// </summary>
public static class SceneKit
{
	static List<GameObject> made = new List<GameObject>();

	// Set at run time by the scripts, never by the scene.
	static readonly HashSet<string> runtimeFields = new HashSet<string> {
		"GameManager.Player", "GameManager.playerController", "GameManager.playerRigidbody", "GameManager.carHealth",
		"Race.startPoint", "Race.CurrentBlock", "Race.edgeBlock", "RaceManager.currentRace", "RaceManager.navigationTarget",
		"Ladder.currentSelected", "CustomizeMenu.thisCar", "Garage.CurrentSelectedUpgrade", "InterfaceManager.blur",
		"CarCameras.target", "HouseAdDaikon.thisSprite", "Account.topBar", "TopBar.currentRaceDoekoez", "CarPart.ScrollBar"
	};

	public static GameObject Obj(string name, Transform parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.parent = parent;
		made.Add(go);
		return go;
	}

	public static GameObject Obj(string name, Transform parent, Vector3 localPosition)
	{
		GameObject go = Obj(name, parent);
		go.transform.localPosition = localPosition;
		return go;
	}

	public static T Add<T>(string name, Transform parent = null) where T : Component
	{
		return Obj(name, parent).AddComponent<T>();
	}

	/// <summary>
	/// A control with named child controls, e.g. a button with its "Price" label.
	/// </summary>
	public static T Control<T>(string name, Transform parent, params string[] children) where T : dfControl
	{
		T control = Add<T>(name, parent);
		foreach (string child in children)
			Add<dfLabel>(child, control.transform);
		return control;
	}

	public static void Hide(params dfControl[] controls)
	{
		foreach (dfControl c in controls)
			c.IsVisible = false;
	}

	public static GameObject Prefab(string name)
	{
		return EngineHost.MakePrefab(Obj(name));
	}

	public static Texture2D Texture(string name)
	{
		return new Texture2D(4, 4) { name = name };
	}

	/// <summary>
	/// Fills what the scene builder left empty in every object made so far, and in what the
	/// filling makes.
	/// </summary>
	public static void FillAll()
	{
		HashSet<Component> filled = new HashSet<Component>();
		bool more = true;
		while (more)
		{
			more = false;
			foreach (GameObject go in made.ToArray())
				foreach (Component c in go.GetComponentsInChildren<Component>(true))
					if (filled.Add(c))
					{
						Fill(c, go);
						more = true;
					}
		}
		made.Clear();
	}

	static bool IsSceneScript(Type t)
	{
		return t.Assembly == typeof(Account).Assembly && t.Namespace == null && !t.Name.StartsWith("df")
			&& t != typeof(RCCCarControllerV2) && t != typeof(RRCCSmartAI) && t != typeof(SmoothLookAt);
	}

	static void Fill(object target, GameObject go)
	{
		for (Type t = target.GetType(); t != null && IsSceneScript(t); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
			{
				if (f.IsNotSerialized || runtimeFields.Contains(t.Name + "." + f.Name))
					continue;
				object value = f.GetValue(target);
				if (value == null || (value is UnityEngine.Object && (UnityEngine.Object)value == null))
				{
					value = Make(f.FieldType, f.Name, go);
					if (value != null)
						f.SetValue(target, value);
				}
				if (value == null || value is UnityEngine.Object)
					continue;
				if (value is IList)
				{
					foreach (object item in (IList)value)
						if (item != null && !(item is UnityEngine.Object) && item.GetType().IsSerializable && item.GetType().Namespace == null)
							Fill(item, go);
				}
				else if (f.FieldType.IsClass && f.FieldType.IsSerializable && f.FieldType != typeof(string))
					Fill(value, go);
			}
	}

	static object Make(Type type, string name, GameObject owner)
	{
		if (type == typeof(string))
			return string.Empty;
		if (type == typeof(GameObject))
			return Obj(name, owner.transform);
		if (type == typeof(Transform))
			return Obj(name, owner.transform).transform;
		if (type == typeof(Material))
			return new Material(name);
		if (type == typeof(Texture2D) || type == typeof(Texture))
			return Texture(name);
		if (type == typeof(dfFollowObject))
			return Add<dfSprite>(name, owner.transform).gameObject.AddComponent(type);
		if (type == typeof(dfTweenFloat) || type == typeof(dfTweenVector2))
			return Tween(type, name, owner.transform);
		if (typeof(dfControl).IsAssignableFrom(type))
			return Obj(name, owner.transform).AddComponent(type);
		if (typeof(Component).IsAssignableFrom(type))
		{
			if (type == typeof(MonoBehaviour))
				return null;
			if (IsSceneScript(type))
			{
				UnityEngine.Object existing = Existing(type);
				if (existing != null)
					return existing;
			}
			return Obj(name, owner.transform).AddComponent(type);
		}
		if (type.IsClass && type.IsSerializable && !typeof(IList).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
			return Activator.CreateInstance(type);
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			return Activator.CreateInstance(type);
		return null;
	}

	static UnityEngine.Object Existing(Type type)
	{
		foreach (GameObject go in made)
			foreach (Component c in go.GetComponentsInChildren<Component>(true))
				if (c.GetType() == type && go.activeInHierarchy)
					return c;
		return null;
	}

	/// <summary>
	/// A tween sits on a control of its own, hidden as the scene keeps it.
	/// </summary>
	public static Component Tween(Type type, string name, Transform parent)
	{
		dfSprite control = Add<dfSprite>(name, parent);
		control.IsVisible = false;
		return control.gameObject.AddComponent(type);
	}

	/// <summary>
	/// The completion of a tween, bound to a method as the scene's event binding does.
	/// </summary>
	public static void Bind<T>(dfTweenComponent<T> tween, Action completed)
	{
		tween.TweenCompleted += sender => completed();
	}
}
