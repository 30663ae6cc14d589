/*
 * Keeps a queue of inactive instances per prefab so objects are reused instead of created and
 * destroyed. GetObject takes an instance from the queue and activates it, or instantiates a new
 * one when the queue is empty, and records it in activeObjects against its prefab. FreeObject uses
 * that record to find the right queue, then deactivates the object and parents it back under the
 * pool. Delayed frees run as coroutines kept in delayedObjects so an immediate free can stop them.
 * All static calls go through the one scene instance found by Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
To setup pool:
1. create a new GameObject
2. drop ObjectPool component onto it
3. drag prefabs into Pool Info slots
4. set the preload amount to preinstantiate objects, e.g:
5 explosion bits
3 enemy ships
60 lasers - 20 shown for us and x3 ships pooled for enemies

To use pool:
ObjectPool.GetObject (enemyLaserPrefab, transform.position, Quaternion.identiy);
ObjectPool.FreeObject (gameObject);

To create pools on-the-fly:
ObjectPool.AddPool (prefab, preload);
- but be more efficient to use a precreated pool
- e.g pool big and small explosions separately
*/

public class ObjectPool : MonoBehaviour
{
	
	const float freeInterval = 0.5f;
	private static bool debugging = false;
	
	[Serializable]
	public class PoolInfo
	{
		public GameObject prefab;
		public int preload;
	}
	
	public PoolInfo[] poolInfo;
	/// <summary>
	/// Maps each prefab asset to its queue of inactive instances.
	/// </summary>
	Dictionary <GameObject, Queue <GameObject>> poolLookup;
	/// <summary>
	/// Maps each handed-out instance to the prefab it came from, so a free knows which queue to
	/// return it to.
	/// </summary>
	Dictionary <GameObject, GameObject> activeObjects;
	Dictionary <GameObject, IEnumerator> delayedObjects;	//track delayed objects so we can cancel them
	
	private static ObjectPool _instance = null;
	/// <summary>
	/// Found with FindObjectOfType on first access and cached afterward.
	/// </summary>
	public static ObjectPool Instance
	{
		get
		{
			if (_instance == null)
				_instance = FindObjectOfType <ObjectPool> ();
			return _instance;
		}
	}
	
	public void Awake ()
	{
		poolLookup = new Dictionary <GameObject, Queue <GameObject>> ();
		delayedObjects = new Dictionary <GameObject, IEnumerator> ();
		
		for (int i = 0; i < poolInfo.Length; i++)
		{
			CreatePool (poolInfo [i].prefab, poolInfo [i].preload);
		}
		
		activeObjects = new Dictionary <GameObject, GameObject> ();
	}
	
	public static void AddPool (GameObject prefab, int preload)
	{
		Instance.CreatePool (prefab, preload);
	}
	
	/// <summary>
	/// Either way, every IPoolable component gets Recycle called and the object is tracked as
	/// active. A prefab with no pool is instantiated without tracking, so freeing it later destroys
	/// it.
	/// </summary>
	public static GameObject GetObject (GameObject prefab, Vector3 position, Quaternion rotation)
	{
		if (Instance.poolLookup.ContainsKey (prefab))
		{
			GameObject obj = null;
			Queue <GameObject> queue = Instance.poolLookup [prefab];
			if (queue.Count > 0)
			{
				obj = queue.Dequeue ();
				// Detaching from the pool first makes the local position and rotation equal world
				// values.
				obj.transform.SetParent (null);
				obj.transform.localPosition = position;
				obj.transform.localRotation = rotation;
				obj.SetActive (true);
				
				MonoBehaviour[] components = obj.GetComponents <MonoBehaviour> ();
				foreach (MonoBehaviour c in components)
				{
					if (c is IPoolable)
						((IPoolable)c).Recycle ();
				}
				
				Instance.activeObjects.Add (obj, prefab);
				if (debugging)
					Debug.Log ("Instantiated " + prefab.name + "; " + queue.Count + " free, " + Instance.activeObjects.Count + " active");
				return obj;
			}
			
			// An empty queue does not limit use: the new instance joins the queue when freed, so
			// the pool grows to its peak number of live objects.
			obj = Instantiate (prefab, position, rotation);
			
			MonoBehaviour[] components2 = obj.GetComponents <MonoBehaviour> ();
			foreach (MonoBehaviour c in components2)
			{
				if (c is IPoolable)
					((IPoolable)c).Recycle ();
			}
			
			Instance.activeObjects.Add (obj, prefab);
			if (debugging)
				Debug.Log ("POOL EMPTY, instantiated " + prefab.name + "; " + Instance.activeObjects.Count + " active");
			return obj;
		}
		
		Debug.Log ("BUG: " + prefab + " is not pooled!");
		return Instantiate (prefab, position, rotation);
	}
	
	public static GameObject GetObject (GameObject prefab)
	{
		return GetObject (prefab, Vector3.zero, Quaternion.identity);
	}
	
	public static GameObject GetObject (GameObject prefab, Vector3 position)
	{
		return GetObject (prefab, position, Quaternion.identity);
	}
	
	//I hate this function, but can easily recall an object by name using this
	public static GameObject GetObject (string prefabName, Vector3 position, Quaternion rotation)
	{
		//terribly inefficient - search all prefab names
		foreach (GameObject prefab in Instance.poolLookup.Keys)
		{
			// Linear search over pool keys by prefab name; if two prefabs share a name, whichever
			// the dictionary yields first wins.
			if (prefab.name == prefabName)
			{
				return GetObject (prefab, position, rotation);
			}
		}
		
		Debug.Log ("BUG: prefab name " + prefabName + " not found in pool");
		return null;
	}
	
	public static void FreeObject (GameObject obj)
	{	
		Instance.DoFreeObject (obj);
	}
	
	/// <summary>
	/// The coroutine is stored so DoFreeObject can cancel it if the object is freed sooner.
	/// Untracked objects are destroyed after the same delay.
	/// </summary>
	public static void FreeObject (GameObject obj, float delay)
	{
		if (debugging)
			Debug.Log ("FreeObject " + obj.name + " " + obj.GetInstanceID () + " " + delay);
		
		if (Instance.activeObjects.ContainsKey (obj))
		{
			IEnumerator enumerator = Instance.DelayedFree (obj, delay);
			if (Instance.delayedObjects.ContainsKey (obj))
				Instance.StopCoroutine (Instance.delayedObjects [obj]);
			Instance.StartCoroutine (enumerator);
			Instance.delayedObjects [obj] = enumerator;
		}
		else
		{
			Debug.Log ("BUG: " + obj.name + " not found in object pools, destroying");
			Destroy (obj, delay);
		}
	}
	
	/// <summary>
	/// Does nothing if the prefab already has a pool, so a repeated AddPool keeps the first preload
	/// count. Preloaded instances wait inactive under the pool object.
	/// </summary>
	void CreatePool (GameObject prefab, int preload)
	{
		if (Instance.poolLookup.ContainsKey (prefab))
			return;
		Queue <GameObject> queue = new Queue <GameObject>();
		for (int i = 0; i < preload; i++)
		{
			GameObject obj = Instantiate (prefab);
			obj.transform.SetParent (transform);
			obj.SetActive (false);
			queue.Enqueue (obj);
		}
		poolLookup.Add (prefab, queue);
		if (debugging)
			Debug.Log ("Created pool for prefab " + prefab + " with " + preload + " preloaded objects");
	}
	
	IEnumerator DelayedFree (GameObject obj, float delay)
	{
		yield return new WaitForSeconds (delay);
		DoFreeObject (obj);
		delayedObjects.Remove (obj);
	}
	
	/// <summary>
	/// Returns a tracked instance to its prefab's queue, reparents it under the pool with
	/// worldPositionStays false, deactivates it and stops any pending delayed free for it. Anything
	/// untracked is destroyed instead.
	/// </summary>
	void DoFreeObject (GameObject obj)
	{
		if (activeObjects.ContainsKey (obj))
		{
			GameObject prefab = activeObjects [obj];
			//can poolLookup ever NOT have key???
			if (poolLookup.ContainsKey (prefab))
				poolLookup [prefab].Enqueue (obj);
			else
			{
				Debug.Log ("BUG: " + prefab.name + " NOT FOUND in pools???");
			}
			obj.transform.SetParent (transform, false);
			obj.gameObject.SetActive (false);
			activeObjects.Remove (obj);	
			if (delayedObjects.ContainsKey (obj))
			{
				StopCoroutine (delayedObjects [obj]);
				delayedObjects.Remove (obj);
			}
			if (debugging)
				Debug.Log ("Freed " + prefab.name + "; " + poolLookup [prefab].Count + " free, " + activeObjects.Count + " active");
		}
		else
		{
			Debug.Log ("BUG: " + obj.name + " not found in object pools, destroying");
			Destroy (obj);
		}
	}

}
