/*
 * Pools MonoBehaviour instances per prefab. Instantiation hands out a cached instance of the
 * prefab when there is one, and otherwise creates one and records its prefab. Destroy parks the
 * instance under an inactive container in the first free slot of that prefab's fixed-size array,
 * and destroys it outright when the array is full. Only objects implementing ICacheObject are
 * accepted. The single instance is created lazily on first access.
 */
using System;
using System.Collections;
using UnityEngine;

namespace RenmeTra.ObjectCache
{
	public class ObjectCacheManager : MonoBehaviour
	{
		/// <summary>
		/// Read only when a prefab's array is first created, so changing it affects only prefabs
		/// first cached afterwards.
		/// </summary>
		public static int MaxCache = 100;
		private static ObjectCacheManager instance;

		private GameObject acceptedCacheContainer;
		private Hashtable caches = new Hashtable();

		public static ObjectCacheManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = CreateInstance();
				}

				return instance;
			}
		}

		/// <summary>
		/// Lets callers check for the manager without creating it, unlike Instance.
		/// </summary>
		public static bool InUse => instance != null;

		private static ObjectCacheManager CreateInstance()
		{
			var targetGameObject = new GameObject("ObjectCacheManager");
			var manager = targetGameObject.AddComponent<ObjectCacheManager>();
			manager.Initialize();
			return manager;
		}

		public void Initialize()
		{
			CreateContainer();
		}

		private void CreateContainer()
		{
			if (acceptedCacheContainer != null)
			{
				// Destroying the old container destroys every instance parked in it. Their array
				// slots then compare equal to null in Unity, so they count as free and GetCache
				// skips them.
				GameObject.Destroy(acceptedCacheContainer.gameObject);
			}

			var cacheContainer = new GameObject("cacheContainer");
			cacheContainer.transform.parent = transform;
			// An inactive container makes every parked instance inactive in the hierarchy without
			// changing their own active flags.
			cacheContainer.SetActive(false);
			acceptedCacheContainer = cacheContainer;
		}

		public T Instantiation<T>(T prefab) where T : MonoBehaviour
		{
			return Instantiation(prefab, null);
		}

		public T Instantiation<T>(T prefab, Transform parentTransform) where T : MonoBehaviour
		{
			if (prefab == null)
				throw new ArgumentException("prefab is null.");
			if (!(prefab is ICacheObject))
			{
				Debug.LogError(prefab.name + " is not implement ICacheObject interface.");
				return null;
			}

			T result = GetCache(prefab);
			if (result != null)
			{
				// The instance leaves its slot before it is returned, so it cannot be handed out
				// twice.
				RemoveFromCache(prefab, result);
				// Setting parent keeps the object's world position. A null parent moves it to the
				// scene root and out of the inactive container.
				result.transform.parent = parentTransform;
				((ICacheObject)result).OnLoadFromCache();
				return result;
			}

			var instObj = (ICacheObject)Instantiate(prefab, parentTransform);
			// The recorded prefab becomes the key that Destroy uses to find this instance's pool.
			instObj.Initialize(prefab);
			instObj.OnInstantiate();
			return (T)instObj;
		}

		public void Destroy<T>(T instanceObject) where T : MonoBehaviour
		{
			if (instanceObject == null)
				throw new ArgumentException("instanceObject is null.");
			if (!(instanceObject is ICacheObject))
			{
				Debug.LogError(instanceObject.name + " is not implement ICacheObject interface.");
				return;
			}

			var cacheObject = (ICacheObject)instanceObject;
			instanceObject.transform.parent = acceptedCacheContainer.transform;
			// A missing key in the Hashtable gives null, so a prefab's array is created the first
			// time one of its instances is stored.
			MonoBehaviour[] cache = (MonoBehaviour[])caches[cacheObject.Prefab];
			if (cache == null)
			{
				cache = new MonoBehaviour[MaxCache];
				caches.Add(cacheObject.Prefab, cache);
			}

			var isSuccessCache = false;
			for (var i = 0; i < cache.Length; i++)
			{
				// The first empty slot is used. With all MaxCache slots of a prefab taken, the
				// instance is destroyed instead.
				if (cache[i] == null)
				{
					cacheObject.OnStoreToCache();
					cache[i] = instanceObject;
					isSuccessCache = true;
					break;
				}
			}

			if (!isSuccessCache)
			{
				GameObject.Destroy(instanceObject.gameObject);
			}
		}

		private T GetCache<T>(T prefab) where T : MonoBehaviour
		{
			var cache = (MonoBehaviour[])caches[prefab];
			if (cache != null && cache.Length > 0)
			{
				for (var i = 0; i < cache.Length; i++)
				{
					if (cache[i] != null)
					{
						return (T)cache[i];
					}
				}
			}

			return null;
		}

		public void RemoveFromCache<T>(T prefab, T instanceObject) where T : MonoBehaviour
		{
			MonoBehaviour[] cache = (MonoBehaviour[])caches[prefab];
			if (cache == null)
				return;

			for (var i = 0; i < cache.Length; i++)
			{
				if (cache[i] == instanceObject)
				{
					cache[i] = null;
					return;
				}
			}
		}

		public void Dispose()
		{
			// Destroys every parked instance along with the old container, then forgets all
			// arrays.
			CreateContainer();
			caches.Clear();
		}
	}
}
