/*
 * A coroutine wait that counts real time scaled by SpeedRate instead of Time.timeScale, finishing
 * once the accumulated time reaches the requested seconds.
 */
using UnityEngine;

namespace RenmeTra.Util.Coroutine
{
    /// <summary>
    /// UnityのWaitForSecondsはスロー再生には対応できない
    /// 代替用に時間とSpeedRate指定して変更できる待機条件
    /// </summary>
    public class WaitForVariableSeconds : CustomYieldInstruction
    {
        /// <summary>
        /// 待機する時間
        /// </summary>
        private readonly float standbySec;
        /// <summary>
        /// 経過した時間
        /// </summary>
        private float elapsedSec;

        public float SpeedRate;

        public WaitForVariableSeconds(float sec)
        {
            standbySec = sec;
            elapsedSec = 0.0f;
        }

        public float StandbySec { get { return standbySec; } }

        public override bool keepWaiting
        {
            get
            {
                // SpeedRate starts at 0, so nothing accumulates until it is set; with 2 seconds
                // and a SpeedRate of 0.5, the wait lasts about 4 real seconds.
                elapsedSec += Time.unscaledDeltaTime * SpeedRate;

                if (standbySec > elapsedSec)
                {
                    return true;
                }
                else
                {
                    // Resetting lets the same instance be yielded again for a full wait.
                    elapsedSec = 0;
                    return false;
                }
            }
        }
    }
}
