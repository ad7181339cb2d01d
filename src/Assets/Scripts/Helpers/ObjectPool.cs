/*
 * Keeps a singleton list of truck game objects so trucks are reused instead of recreated. FillPool
 * pre-creates inactive trucks. GetObject hands out an inactive truck, or instantiates a new one
 * when none is free. HideAll deactivates every pooled object, which returns them all for reuse.
 * _poolItem is only scratch space holding the last object created or handed out.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Scripts.Helpers
{
    public class ObjectPool
    {
        private static ObjectPool _instance;
        private GameObject _poolItem;

        private readonly List<GameObject> _pool = new List<GameObject>();

        public static ObjectPool Instance
        {
            get { return _instance ?? (_instance = new ObjectPool()); }
        } //Singleton

        /// <summary>
        /// Tops the pool up to count. With 5 already pooled and count 20, iterations 0–4 are
        /// skipped and 15 inactive trucks are added. If the pool already holds count or more,
        /// nothing is created.
        /// </summary>
        public void FillPool(int count = 20)
        {
            int pooledCount = _pool.Count;
            for (int i = 0; i < count; i++)
            {
                if (i < pooledCount) continue;
                _poolItem = Object.Instantiate(GameConfig.Instance.Truck, Vector3.zero, Quaternion.identity);
                _poolItem.SetActive(false);
                _pool.Add(_poolItem);
            }
        }

        public GameObject GetObject(Vector3 position, Quaternion rotation)
        {
            _poolItem = _pool.Find(obj => obj.GetComponent<Truck>() != null && !obj.activeSelf);

            // A newly instantiated truck is not activated here, so it keeps the prefab's active
            // state. Only reused trucks need their pose set before SetActive.
            if (_poolItem == null)
            {
                _poolItem = Object.Instantiate(GameConfig.Instance.Truck, position, rotation);
                _pool.Add(_poolItem);
            }
            else
            {
                _poolItem.transform.position = position;
                _poolItem.transform.rotation = rotation;
                _poolItem.SetActive(true);
            }

            return _poolItem;
        }

        /// <summary>
        /// Only objects carrying a Truck component are counted.
        /// </summary>
        public int GetActiveObjectCount()
        {
            return _pool.FindAll(obj => obj.GetComponent<Truck>() != null && obj.activeSelf).Count;
        }

        public void HideAll()
        {
            for (int i = 0, cnt = _pool.Count; i < cnt; i++) _pool[i].SetActive(false);
        }
    }
}
