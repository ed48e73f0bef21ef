/*
 * Base for objects pooled by ObjectCacheManager. Initialize records the source prefab, which
 * serves as the pool key, and subclasses supply the hooks run on creation, reuse and return to the
 * pool.
 */
using UnityEngine;

namespace RenmeTra.ObjectCache
{
	public abstract class AbstractCacheObject : MonoBehaviour, ICacheObject
	{
		public MonoBehaviour Prefab { get; private set; }

		public virtual void Initialize(MonoBehaviour prefab)
		{
			Prefab = prefab;
		}

		public abstract void OnInstantiate();

		public abstract void OnLoadFromCache();

		public abstract void OnStoreToCache();

		public virtual void Dispose()
		{
			Prefab = null;
		}

		protected virtual void OnDestroy()
		{
			Dispose();
		}
	}
}
