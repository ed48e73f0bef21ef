/*
 * Collects a streamed asset bundle download in a MemoryStream and, on completion, passes the whole
 * byte array with the stored name to a callback once, then closes the stream. Progress is computed
 * the same way as for the file handler, from bytes received against the announced content length.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace RenmeTra.ResourceLoader.Storage{
  /// <summary>AssetBundleバイナリファイルをストリーミングダウンロードしてメモリに保存するためのハンドラー</summary>
  public class AssetbundleDownloadToMemoryHandler : DownloadHandlerScript{
    private MemoryStream memoryStream;
    private int offset;
    private int downloadFileLength;
    /// <summary>
    /// Passed back unchanged as the callback's first argument; the memory storage passes the bundle
    /// file name here.
    /// </summary>
    private readonly string acceptedPath;
    private Action<string, byte[]> onCompleteDownloadCallback;

    public AssetbundleDownloadToMemoryHandler(string path, byte[] buffer, Action<string, byte[]> onCompleteDownload) : base(buffer){
      acceptedPath = path;
      memoryStream = new MemoryStream();
      onCompleteDownloadCallback = onCompleteDownload;
    }

    protected override bool ReceiveData(byte[] downloadedBytes, int dataLength){
      // Returning false tells Unity to abort the download.
      if (downloadedBytes == null || downloadedBytes.Length < 1){
        return false;
      }
      if (memoryStream != null && dataLength > 0){
        memoryStream.Write(downloadedBytes, 0, dataLength);
      }
      offset += dataLength;

      return true;
    }

    protected override void CompleteContent(){
      if (onCompleteDownloadCallback != null && memoryStream != null){
        // The callback gets a copy of the bytes received, without the stream's spare capacity.
        onCompleteDownloadCallback(acceptedPath, memoryStream.ToArray());
        // Cleared so the callback can run at most once.
        onCompleteDownloadCallback = null;
      }

      CloseAndDisposeMemoryStream();
    }

    protected override void ReceiveContentLength(int contentLength){
      downloadFileLength = contentLength;
    }

    /// <summary>
    /// Reports 0 until a content length arrives, then the received fraction of it.
    /// </summary>
    protected override float GetProgress(){
      if (downloadFileLength == 0){
        return 0f;
      }
      return (float)offset / downloadFileLength;
    }

    private void CloseAndDisposeMemoryStream(){
      if (memoryStream != null){
        memoryStream.Flush();
        memoryStream.Close();
        memoryStream = null;
      }
    }
  }
}
