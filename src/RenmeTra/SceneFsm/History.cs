/*
 * Keeps a history of visited scenes as a list used like a stack. Push appends the newest entry
 * and, when a capacity is set, drops the oldest entries to stay within it; Pop removes and returns
 * the newest entry, or null when empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenmeTra.SceneFsm {
  public class History{
    /// <summary>ヒストリーに保持する情報</summary>
    public class HistoryInfo{
      public Type SceneType;
      public string ScenePrefabPath;
      public object SceneParameter;
    }

    private readonly int acceptedHistoryCapacity;

    private readonly List<HistoryInfo> historyStack = new List<HistoryInfo>();

    /// <summary>
    /// Zero or a negative value means unlimited.
    /// </summary>
    public History(int historyCapacity = 0){
      acceptedHistoryCapacity = historyCapacity;
    }


    public int HistoryCount(){
      return historyStack.Count();
    }

    /// <summary>シーン情報をPushする</summary>
    /// <remarks>Historyの許容限界を超えた場合は最も古くなったデータを削除し、許容内に留める。</remarks>
    public void Push(Type sceneType, string scenePrefabPath, object sceneParameter = null){
      historyStack.Add(new HistoryInfo{ SceneType=sceneType, ScenePrefabPath= scenePrefabPath, SceneParameter= sceneParameter});

      // For example, with capacity 3 a fourth Push gives count 4, so 4 - 3 = 1 entry is removed
      // from the front.
      if (acceptedHistoryCapacity > 0 && historyStack.Count > acceptedHistoryCapacity){
        var removeCount = historyStack.Count - acceptedHistoryCapacity;
        for (var i = 0; i < removeCount; ++i){
          historyStack.RemoveAt(0);
        }
      }
    }

    /// <summary>
    /// Returns null instead of throwing when the history is empty.
    /// </summary>
    public HistoryInfo Pop(){
      if (historyStack.Any()){
        var removed = historyStack[historyStack.Count-1];
        historyStack.RemoveAt(historyStack.Count - 1);

        return removed;
      }

      return null;
    }

    public void Clear(){
      historyStack.Clear();
    }
  }
}
