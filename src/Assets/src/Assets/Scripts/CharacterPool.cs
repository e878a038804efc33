/*
 * Pools instances of Resources prefabs by path, treating any instance inactive in the hierarchy as
 * free. Instantiate loads the prefab, records every transform's starting active flag in a
 * RestorePoolState and registers the instance. Add uses it to pre-warm a hidden copy. GetResource
 * rewinds a free instance to that recorded state, or falls back to a new pooled one. Callers
 * return an instance by deactivating it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class RestorePoolState : MonoBehaviour
{
	internal bool activeSelf;
	internal void Reset()
	{
		gameObject.SetActive(activeSelf);
	}
}

public class CharacterPool
{
	private Dictionary<string, List<GameObject>> pool = new Dictionary<string, List<GameObject>>();

	public GameObject GetResource(string path)
	{
		if (pool.ContainsKey(path))
		{
			GameObject go = FindInPool(path);
			if (go != null)
			{
				// Stopping and then simulating to time zero with restart clears leftover particles
				// from the last use, including on inactive children.
				foreach (ParticleSystem particleSystem in go.GetComponentsInChildren<ParticleSystem>(true))
				{
					particleSystem.Stop();
					particleSystem.Simulate(0, false, true);
				}

				foreach (RestorePoolState restoreState in go.GetComponentsInChildren<RestorePoolState>(true))
				{
					restoreState.Reset();
				}

				// Remove all objects created after instantiation
				foreach (Transform child in go.GetComponentsInChildren<Transform>(true).Where(t => !t.gameObject.GetComponent<RestorePoolState>()))
				{
					// The root also carries RestorePoolState, so it is never matched; only
					// transforms added after instantiation are destroyed.
					GameObject.Destroy(child.gameObject);
				}

				go.SetActive(true);
				return go;
			}
		}

		Debug.LogWarning(String.Format("Unable to find object '{0}' in pool, maybe we're using too many units?", path));
		// Returns null if the resource cannot be loaded; otherwise the new instance is active and
		// already registered in the pool.
		return Instantiate(path);
	}

	public void Add(string path)
	{
		GameObject newlyCreated = Instantiate(path);
		if (newlyCreated != null)
		{
			newlyCreated.SetActive(false);
		}
	}

	private GameObject FindInPool(string path)
	{
		List<GameObject> list = pool[path];
		if (list == null)
		{
			return null;
		}

		for (int i = 0; i < list.Count; i++)
		{
			GameObject go = list[i];
			if (!go.activeInHierarchy)
			{
				return go;
			}
		}

		return null;
	}

	private GameObject Instantiate(string path)
	{
		UnityEngine.Object goTemplate = Resources.Load(path);
		if (goTemplate == null)
		{
			Debug.LogWarning("Couldn't find resource " + path);
			return null;
		}

		GameObject go = GameObject.Instantiate(goTemplate) as GameObject;

		// We need to keep track of the active state of every child on instantiation
		foreach (Transform child in go.GetComponentsInChildren<Transform>(true))
		{
			RestorePoolState restoreState = NGUITools.AddMissingComponent<RestorePoolState>(child.gameObject);
			restoreState.activeSelf = child.gameObject.activeSelf;
		}

		if (!pool.ContainsKey(path))
		{
			List<GameObject> list = new List<GameObject>();
			pool.Add(path, list);
		}

		pool[path].Add(go);
		return go;
	}
}
