// Stand-in for Unity Serializer's LevelSerializer, LevelLoader, SaveGameManager and Radical helpers: saves a
// GameObject tree with its components' members and loads it back as a new tree (own format, see ObjectGraph.cs).
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;
using Serialization;
using UnityEngine;

public static class LevelSerializer
{
	/// <summary>The tree under root: names, active states, components (but Transform) with their saved members, children.</summary>
	public static byte[] SaveObjectTree(GameObject root)
	{
		return Encoding.UTF8.GetBytes(Save(root, new GraphWriter()).ToJsonString(GraphWriter.Deep));
	}

	static JsonObject Save(GameObject go, GraphWriter writer)
	{
		var components = new JsonArray();
		foreach (Component c in go.GetComponents<Component>())
		{
			if (c is Transform) continue;
			components.Add(new JsonObject { ["$t"] = GraphWriter.TypeName(c.GetType()), ["$f"] = writer.WriteMembers(c, c.GetType()) });
		}
		var children = new JsonArray();
		for (int i = 0; i < go.transform.childCount; i++) children.Add(Save(go.transform.GetChild(i).gameObject, writer));
		return new JsonObject { ["name"] = go.name, ["active"] = go.activeSelf, ["components"] = components, ["children"] = children };
	}

	/// <summary>
	/// Builds a new tree from the data (AddComponent runs Awake and OnEnable), then restores the members, then calls
	/// Deserialized() on every restored object, then onComplete. All of it happens before this returns.
	/// </summary>
	public static LevelLoader LoadObjectTree(byte[] data, Action<LevelLoader> onComplete = null)
	{
		var reader = new GraphReader();
		var restore = new List<KeyValuePair<Component, JsonObject>>();
		var loader = new LevelLoader();
		loader.rootObject = Load(GraphReader.Parse(Encoding.UTF8.GetString(data)).AsObject(), null, restore);
		foreach (var kv in restore) reader.Restore(kv.Key, kv.Key.GetType(), kv.Value);
		reader.CallDeserialized();
		if (onComplete != null) onComplete(loader);
		return loader;
	}

	static GameObject Load(JsonObject node, Transform parent, List<KeyValuePair<Component, JsonObject>> restore)
	{
		var go = new GameObject((string)node["name"]);
		if (parent != null) go.transform.parent = parent;
		go.SetActive((bool)node["active"]);
		foreach (JsonNode c in node["components"].AsArray())
		{
			Component component = go.AddComponent(GraphReader.Resolve((string)c["$t"]));
			restore.Add(new KeyValuePair<Component, JsonObject>(component, c["$f"].AsObject()));
		}
		foreach (JsonNode child in node["children"].AsArray()) Load(child.AsObject(), go.transform, restore);
		return go;
	}
}

/// <summary>What a load hands to its callback: the root of the new tree.</summary>
public class LevelLoader
{
	public GameObject rootObject;
}

/// <summary>The serializer's scene object; Instance creates it when there is none.</summary>
public class SaveGameManager : MonoBehaviour
{
	static SaveGameManager instance;

	public static SaveGameManager Instance
	{
		get
		{
			if (instance == null) instance = new GameObject("SaveGameManager").AddComponent<SaveGameManager>();
			return instance;
		}
	}
}

public static class Radical
{
	/// <summary>Removes the first component of the type from the GameObject at once.</summary>
	public static void RemoveComponent(GameObject go, Type type)
	{
		Component c = go.GetComponent(type);
		if (c != null) UnityEngine.Object.DestroyImmediate(c);
	}
}
