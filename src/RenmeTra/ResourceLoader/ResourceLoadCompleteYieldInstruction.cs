/*
 * A coroutine wait that lasts as long as any accepted loading record still reports status Wait.
 * Unity polls keepWaiting every frame. Once nothing is waiting, including when no record was ever
 * accepted, the records are cleared and the wait ends, so the instance starts empty if it is used
 * again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace RenmeTra.ResourceLoader
{
  /// <summary>
  /// リソースのロードが完了を待つYieldInstruction
  /// </summary>
  public class ResourceLoadCompleteYieldInstruction : CustomYieldInstruction
  {
    private readonly List<ResourceLoader.LoadingInfo> loadingInfos = new List<ResourceLoader.LoadingInfo>();

    /// <summary>
    /// インスタンス生成
    /// </summary>
    public ResourceLoadCompleteYieldInstruction ()
    {
    }

    /// <summary>
    /// ローダーの情報を保管する
    /// </summary>
    public void AcceptLoadingInfo(ResourceLoader.LoadingInfo loadingInfo)
    {
      loadingInfos.Add(loadingInfo);
    }

    public override bool keepWaiting
    {
      get
      {
        bool busy = IsBusy();
        if (!busy)
        {
          // ロード完了後は保持しているローダーの情報を破棄する
          loadingInfos.Clear();
        }
        return busy;
      }
    }

    /// <summary>
    /// trueならローディング中
    /// </summary>
    /// <returns>ローディング中ならtrue</returns>
    private bool IsBusy()
    {
      return loadingInfos.Count > 0 && loadingInfos.Any(info => info.Status == ResourceLoader.LoadingInfo.LoadingStatus.Wait);
    }
  }
}
