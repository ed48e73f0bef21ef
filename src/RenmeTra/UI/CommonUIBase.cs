/*
 * Gives UI panels a frame-driven timer queue. Wait adds an entry, UpdateWaitSec adds elapsed time
 * to each entry and runs its callback once the entry's time is reached, and CancelWait drops a
 * named entry. Update feeds the queue unscaled time, so timers keep running while time scale is
 * zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace RenmeTra.UI
{
    public class CommonUIBase : UIBase
    {
        private readonly List<WaitInfo> waitInfos = new List<WaitInfo>();

        protected virtual void Update() => UpdateWaitSec(Time.unscaledDeltaTime);

        protected void UpdateWaitSec(float deltaTime)
        {
            if (!waitInfos.Any())
                return;
            // Walking backwards lets RemoveAt drop finished entries without skipping the next one;
            // entries a callback adds land past the current index and wait for the next call.
            for (int index = waitInfos.Count - 1; index >= 0; --index)
            {
                waitInfos[index].CurrentWaitSec += deltaTime;
                // A zero-second wait fires on the first call after it is queued, since any
                // non-negative elapsed time reaches it.
                if (waitInfos[index].CurrentWaitSec >= waitInfos[index].WaitSec)
                {
                    WaitInfo waitInfo = waitInfos[index];
                    // The entry is removed before its callback runs, so the callback may schedule
                    // a wait under the same name without the duplicate warning.
                    waitInfos.RemoveAt(index);
                    if (waitInfo.CompleteWaitCallback != null)
                    {
                        waitInfo.CompleteWaitCallback();
                    }

                    waitInfo.Dispose();
                }
            }
        }

        protected void Wait(float sec, Action callback = null, string waitIdentifier = null)
        {
            // When a wait with this name is already queued, the queued one is kept and the new one
            // is dropped with a warning; unnamed waits never clash.
            if (waitIdentifier != null &&
                waitInfos.Any(waitInfo => waitInfo.Name == waitIdentifier))
                Debug.LogWarning(string.Format("{0} is already exists", waitIdentifier));
            else
                waitInfos.Add(new WaitInfo(sec, callback, waitIdentifier));
        }

        protected void CancelWait(string waitIdentifier)
        {
            WaitInfo target = waitInfos.FirstOrDefault(waitInfo => waitInfo.Name == waitIdentifier);
            if (target == null)
                return;
            waitInfos.Remove(target);
            target.Dispose();
        }

        protected void ReleaseFields()
        {
            FieldInfo[] fields = GetType()
                .GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            // Sets to null every reference-typed instance field that GetFields returns for the
            // runtime type; value-type fields keep their values.
            foreach (FieldInfo fieldInfo in fields.Where(fieldInfo => !fieldInfo.FieldType.IsValueType))
                fieldInfo.SetValue(this, null);
        }

        protected override void OnAwakeUI()
        {
        }

        protected override void OnDestroyUI()
        {
            waitInfos.ForEach(waitInfo => waitInfo.Dispose());
            waitInfos.Clear();
        }

        private class WaitInfo
        {
            public readonly string Name;
            public float CurrentWaitSec;

            public WaitInfo(float waitSec, Action completeWaitCallback, string waitInfoName = null)
            {
                CurrentWaitSec = 0.0f;
                WaitSec = waitSec;
                CompleteWaitCallback = completeWaitCallback;
                Name = waitInfoName;
            }

            public float WaitSec { get; private set; }

            public Action CompleteWaitCallback { get; private set; }

            public void Dispose() => CompleteWaitCallback = null;
        }
    }
}
