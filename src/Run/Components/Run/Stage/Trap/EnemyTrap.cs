/*
 * Trap that also carries a serialized enemy kind, Fire by default, for other code to read.
 */
using DG.Tweening;
using UnityEngine;

namespace Run.Components.Run.Stage.Trap
{
    public class EnemyTrap : TrapBase
    {
        [SerializeField]
        private EnemyTypes enemyType = EnemyTypes.Fire;
        public EnemyTypes EnemyType => enemyType;

        public enum EnemyTypes
        {
            Fire,
            Enemy
        }
    }
}
