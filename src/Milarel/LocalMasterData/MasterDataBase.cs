/*
 * Serializable base for master data rows; Initialize is an overridable hook that does nothing
 * here.
 */
using System;
using UnityEngine;

namespace Milarel.LocalMasterData
{
    [Serializable]
    public class MasterDataBase
    {
        public virtual void Initialize()
        {
            
        }
    }
}
