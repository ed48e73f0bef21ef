using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace RenmeTra.UI
{
    public class CommonUIBase : UIBase
    {
        private readonly System.Collections.Generic.List<CommonUIBase.WaitInfo> waitInfos = new System.Collections.Generic.List<CommonUIBase.WaitInfo>();

        protected virtual void Update() => UpdateWaitSec(Time.unscaledDeltaTime);

        protected void UpdateWaitSec(float deltaTime)
        {
            if (!this.waitInfos.Any<CommonUIBase.WaitInfo>())
                return;
            // Iterates backwards so RemoveAt does not skip the next entry, and a callback that
            // adds a wait appends beyond the current index.
            for (int index = this.waitInfos.Count - 1; index >= 0; --index)
            {
                this.waitInfos[index].CurrentWaitSec += deltaTime;
                // A wait of zero seconds completes on the first update after it is added.
                if ((double) this.waitInfos[index].CurrentWaitSec >= (double) this.waitInfos[index].WaitSec)
                {
                    CommonUIBase.WaitInfo waitInfo = this.waitInfos[index];
                    this.waitInfos.RemoveAt(index);
                    // The entry is removed before its callback runs, so the callback may register
                    // a wait with the same identifier again.
                    if (waitInfo.CompleteWaitCallback != null)
                    {
                        Action waitCallback = waitInfo.CompleteWaitCallback;
                        waitCallback();
                    }

                    waitInfo.Dispose();
                }
            }
        }

        protected void Wait(float sec, Action callback = null, string waitIdentifier = null)
        {
            // A named wait is only added when no wait with that name exists; the duplicate is
            // dropped with a warning, not replaced.
            if (waitIdentifier != null &&
                this.waitInfos.Any<CommonUIBase.WaitInfo>((Func<CommonUIBase.WaitInfo, bool>) (waitInfo =>
                    waitInfo.Name == waitIdentifier)))
                Debug.LogWarning((object) string.Format("{0} is already exists", (object) waitIdentifier));
            else
                this.waitInfos.Add(new CommonUIBase.WaitInfo(sec, callback, waitIdentifier));
        }

        protected void CancelWait(string waitIdentifier)
        {
            // Only the first wait with this name is removed; unnamed waits compare equal to a null
            // identifier.
            CommonUIBase.WaitInfo target = this.waitInfos.FirstOrDefault<CommonUIBase.WaitInfo>(
                (Func<CommonUIBase.WaitInfo, bool>) (waitInfo => waitInfo.Name == waitIdentifier));
            if (target == null)
                return;
            this.waitInfos.Remove(target);
            target.Dispose();
        }

        protected void ReleaseFields()
        {
            // Nulls every reference-type field, public or not, declared on the runtime type;
            // fields are found through reflection.
            FieldInfo[] fields = this.GetType()
                .GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            foreach (FieldInfo fieldInfo in ((IEnumerable<FieldInfo>) fields).Where<FieldInfo>(
                (Func<FieldInfo, bool>) (fieldInfo => !fieldInfo.FieldType.IsValueType)))
                fieldInfo.SetValue((object) this, (object) null);
        }

        protected override void OnAwakeUI()
        {
        }

        protected override void OnDestroyUI()
        {
            // Dropping callbacks before clearing makes any still-held WaitInfo reference inert.
            this.waitInfos.ForEach((Action<CommonUIBase.WaitInfo>) (waitInfo => waitInfo.Dispose()));
            this.waitInfos.Clear();
        }

        private class WaitInfo
        {
            public readonly string Name;
            public float CurrentWaitSec;

            public WaitInfo(float waitSec, Action completeWaitCallback, string waitInfoName = null)
            {
                this.CurrentWaitSec = 0.0f;
                this.WaitSec = waitSec;
                this.CompleteWaitCallback = completeWaitCallback;
                this.Name = waitInfoName;
            }

            public float WaitSec { get; private set; }

            public Action CompleteWaitCallback { get; private set; }

            /// <summary>
            /// Only clears the callback so it cannot run; the entry itself stays wherever it is
            /// held.
            /// </summary>
            public void Dispose() => this.CompleteWaitCallback = (Action) null;
        }
    }
}
