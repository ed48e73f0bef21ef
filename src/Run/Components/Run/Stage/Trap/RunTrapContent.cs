/*
 * Component holding a serialized prefab reference that it exposes as Prefab; its Awake and
 * OnDestroy do nothing.
 */
using UnityEngine;

namespace Run.Components.Run.Stage.Trap
{
    public class RunTrapContent : MonoBehaviour
    {
        [SerializeField]
        private GameObject contentPrefab;

        public GameObject Prefab => contentPrefab;

        private void Awake()
        {
        }

        private void OnDestroy()
        {
        }
    }
}
