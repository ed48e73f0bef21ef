using RenmeTra.ResourceLoader.Resource;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenmeTra.ResourceLoader{
  /// <summary>リソースローダー</summary>
  /// <remarks>
  /// シーン毎に生成されるローダー
  /// </remarks>
  public class ResourceLoader : MonoBehaviour{
    /// <summary>
    /// Receives every object loaded for one request (an empty array when nothing was found)
    /// together with the user data given to Load.
    /// </summary>
    public delegate void OnCompleteLoad(UnityEngine.Object[] loadedObjects, object userData);

    /// <summary>
    /// Handle returned by Load. Status starts at Wait and ends at Done or Canceled; a queued entry
    /// left in any state other than Wait is skipped when dequeued.
    /// </summary>
    public class LoadingInfo{
      public enum LoadingStatus{
        Wait,
        Done,
        Canceled,
      }

      /// <summary>リソースID</summary>
      public Uri Uri;

      /// <summary>ユーザーデータ</summary>
      public object UserData;

      /// <summary>ロード完了通知先</summary>
      public OnCompleteLoad OnCompleteCallback;

      /// <summary>リソースタイプ</summary>
      public Type ResourceType;

      public LoadingStatus Status;

      /// <summary>
      /// The Uri constructor throws for a string that is not an absolute URI, so a malformed
      /// uriString fails inside Load before anything is queued.
      /// </summary>
      public LoadingInfo(string uriString, Type resourceType, OnCompleteLoad onComplete, object userData){
        Status = LoadingStatus.Wait;
        Uri = new Uri(uriString);
        ResourceType = resourceType;
        OnCompleteCallback = onComplete;
        UserData = userData;
      }


      public void Cancel(){
        Status = LoadingStatus.Canceled;
      }

      /// <summary>
      /// Drops the callback and user data so a finished or cancelled request no longer keeps them
      /// alive.
      /// </summary>
      public void FinalizeResource(){
        OnCompleteCallback = null;
        UserData = null;
      }
    }


    /// <summary>
    /// Null until AcceptAssetBundleLoader runs. UnloadLoadedAssetBundle sets it back to null, after
    /// which Load and Unload only log an error.
    /// </summary>
    private AssetBundleLoader assetbundleLoader;

    /// <summary>
    /// Pending requests in FIFO order; only the head is taken, and only while no load coroutine is
    /// running.
    /// </summary>
    private readonly Queue<LoadingInfo> loadQue = new Queue<LoadingInfo>();

    /// <summary>
    /// Set at the start of ResourceLoadCoroutine and cleared at its end or by Dispose; while it is
    /// true, Update takes nothing from the queue.
    /// </summary>
    private bool nowLoading;

    /// <summary>The request whose coroutine is running, cancelled if Dispose stops it.</summary>
    private LoadingInfo loadingInfo;

    public ResourceLoader() {}

    /// <summary>リソース読み込みクラスを取得するファイルローダーを設定する</summary>
    public void AcceptAssetBundleLoader(AssetBundleLoader fileLoader){
      assetbundleLoader = fileLoader;
    }

    /// <summary>リソースロード</summary>
    /// <param name="uriString">リソースID(例: resources://title/Prefab/button or assetbundle://hostname/scenes/title)</param>
    /// <param name="onComplete">ロードが完了した時の通知先</param>
    public LoadingInfo Load<T>(string uriString, OnCompleteLoad onComplete, object userData = null){
      if (assetbundleLoader == null){
        Debug.LogError("AssetBundleLoader is not accepted.");
        return null;
      }

      var info = new LoadingInfo(uriString, typeof(T), onComplete, userData);
      loadQue.Enqueue(info);

      return info;
    }

    /// <summary>リソースアンロード</summary>
    public void Unload(string uriString, bool unloadAllLoadedObject = false){
      if (assetbundleLoader == null){
        Debug.LogError("AssetBundleLoader is not accepted.");
        return;
      }

      var uri = new Uri(uriString);
      if (uri.Scheme.ToLower() == "assetbundle"){
        var assetBundleResource = assetbundleLoader.GetLoadedAssetBundleResourceByName(uri.Host);
        if (assetBundleResource != null){
          var fileName = uri.LocalPath;
          if (fileName.StartsWith("/")){
            fileName = fileName.Remove(0, 1);
          }
          assetBundleResource.RemoveUser(this, fileName);
        }
        // Runs even when the named bundle is not loaded.
        assetbundleLoader.UnloadUnused(unloadAllLoadedObject);
      }
    }

    /// <summary>キューに積んである読み込みを全てキャンセル</summary>
    public void CancelLoadAll(){
      // Dropped requests are marked cancelled, so nothing waits on them, and their callbacks are
      // cleared before the queue is emptied, so none can report back. A coroutine already running
      // is not stopped here and clears the busy flag itself; Dispose stops it first.
      foreach (var info in loadQue){
        info.Cancel();
        info.FinalizeResource();
      }

      loadQue.Clear();
    }


    private void Update(){
      ProcessResourceLoadQueue();
    }


    private void ProcessResourceLoadQueue(){
      // At most one load starts per call, but cancelled entries are skipped within that same call.
      if (nowLoading || loadQue.Count <= 0){
        return;
      }

      var info = loadQue.Dequeue();

      if (info.Status != LoadingInfo.LoadingStatus.Wait){
        // キャンセルされていたら待機している間にキャンセルされた可能性がある。
        info.FinalizeResource();
        // Recurses so a cancelled entry does not use up a frame; a long run of cancelled entries
        // is drained in one call.
        ProcessResourceLoadQueue();
      }
      else{
        StartCoroutine(ResourceLoadCoroutine(info));
      }
    }


    private System.Collections.IEnumerator ResourceLoadCoroutine(LoadingInfo loaderInfo){
      nowLoading = true;
      loadingInfo = loaderInfo;

      var loadedAssets = new UnityEngine.Object[0];

      if (loaderInfo.Uri.Scheme.ToLower() == "resources") {
        var resource = new BuiltInResource();
        
        string resourcePath = loaderInfo.Uri.Host;
        if (loaderInfo.Uri.LocalPath != "/") {
          resourcePath += loaderInfo.Uri.LocalPath;
        }

        // A Sprite[] request loads every Sprite at the path synchronously, with no yield, so the
        // coroutine can finish in its first step.
        if (loaderInfo.ResourceType == typeof(Sprite[])) {
          loadedAssets = resource.LoadAll(resourcePath, typeof(Sprite));
        }
        else {
          var asyncOperator = resource.LoadAsync(resourcePath, loaderInfo.ResourceType);
          while (!asyncOperator.isDone) {
            yield return null;
          }

          var loadAsset = ((ResourceRequest)asyncOperator).asset;
          if (loadAsset != null) {
            loadedAssets = new [] { loadAsset };
          }
        }
      }
      else if (loaderInfo.Uri.Scheme.ToLower() == "assetbundle") {
        // Waits for the loader to finish loading the bundle named by the host before the bundle is
        // looked up.
        yield return assetbundleLoader.LoadByAssetBundleName(loaderInfo.Uri.Host);

        var fileName = loaderInfo.Uri.LocalPath;
        if (fileName.StartsWith("/")) {
          fileName = fileName.Remove(0, 1);
        }

        var assetBundleResource = assetbundleLoader.GetLoadedAssetBundleResourceByName(loaderInfo.Uri.Host);
        if (assetBundleResource != null) {
          // Records this loader as a user of that asset; Unload and UnloadLoadedAssetBundle remove
          // the entry again.
          assetBundleResource.AddUser(this, fileName);
          assetBundleResource.IsReady = true;

          // A null request leaves loadedAssets empty, which leads to the not-found log below.
          var asyncOperator = assetBundleResource.LoadAsync(fileName, loaderInfo.ResourceType);
          if (asyncOperator != null) {
            while (!asyncOperator.isDone) {
              yield return null;
            }

            // allAssets can hold several objects, for example sub-assets, and all of them are
            // passed to the callback.
            loadedAssets = ((AssetBundleRequest)asyncOperator).allAssets;
          }
        }
        else {
          Debug.LogError(string.Format("Not found Assetbundle : [{0}]", loaderInfo.Uri.Host));
        }
      }

      // An empty result is only logged; the callback still runs, with a zero-length array.
      if (loadedAssets.Length <= 0) {
        Debug.LogError(string.Format("Not found resource : [{0}]", loaderInfo.Uri));
      }

      // A request cancelled while loading gets no callback, but anything it loaded and any user
      // entry it added stay in place.
      if (loaderInfo.Status != LoadingInfo.LoadingStatus.Canceled) {
        loaderInfo.Status = LoadingInfo.LoadingStatus.Done;

        if (loaderInfo.OnCompleteCallback != null) {
          loaderInfo.OnCompleteCallback(loadedAssets, loaderInfo.UserData);
          loaderInfo.OnCompleteCallback = null;
        }
      }

      // Clearing these lets the next Update start the following request.
      loaderInfo.FinalizeResource();
      loadingInfo = null;
      nowLoading = false;
    }

    /// <summary>AssetBundleのアンロード</summary>
    public void UnloadLoadedAssetBundle(bool unloadAllLoadedObject = false){
      if (assetbundleLoader == null){
        return;
      }

      assetbundleLoader.GetAllLoadedAssetBundleResource().ForEach(resource =>{
        resource.RemoveUser(this);
      });
      assetbundleLoader.UnloadUnused(unloadAllLoadedObject);

      assetbundleLoader = null;
    }


    private void OnDestroy(){
      Dispose();
    }

    public void Dispose(){
      // Coroutines are stopped first so none can run a callback or reset nowLoading after the
      // cancel; the stopped request is cancelled and the busy flag reset.
      StopAllCoroutines();
      if (loadingInfo != null){
        loadingInfo.Cancel();
        loadingInfo.FinalizeResource();
        loadingInfo = null;
      }
      nowLoading = false;

      CancelLoadAll();
      // Passes true, so unloading can also release objects already loaded from those bundles.
      UnloadLoadedAssetBundle(true);

      loadQue.Clear();
    }

  }
}
