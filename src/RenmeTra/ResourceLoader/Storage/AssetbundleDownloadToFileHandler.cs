/*
 * Streams a downloaded asset bundle straight into a file as chunks arrive, without holding the
 * whole body in memory. The file is created when the handler is constructed, each chunk is
 * appended in ReceiveData, and the stream is flushed and closed at completion or disposal.
 * Progress is computed from the bytes received against the announced content length.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace RenmeTra.ResourceLoader.Storage{
  /// <summary>AssetBundleバイナリファイルをストリーミングダウンロードしてストレージに保存するためのハンドラ</summary>
  public class AssetbundleDownloadToFileHandler : DownloadHandlerScript{
    /// <summary>
    /// File handle stays open from construction until CompleteContent, or until Dispose when the
    /// download fails or is left.
    /// </summary>
    private FileStream fileStream;
    /// <summary>
    /// Running total of bytes written, used only for progress.
    /// </summary>
    private int offset;
    private int downloadFileLength;

    /// <summary>
    /// Creates the folder and truncates or creates the file immediately, so even a download that
    /// fails leaves a file behind.
    /// </summary>
    public AssetbundleDownloadToFileHandler(string outputDirectory, string outputFilename, byte[] buffer) : base(buffer){
      if (!Directory.Exists(outputDirectory)){
        Directory.CreateDirectory(outputDirectory);
      }

      fileStream = new FileStream(outputDirectory + "/" + outputFilename, FileMode.Create, FileAccess.Write);
    }

    protected override bool ReceiveData(byte[] downloadedBytes, int dataLength){
      // Returning false tells Unity to abort the download.
      if (downloadedBytes == null || downloadedBytes.Length < 1){
        return false;
      }
      if (fileStream != null && dataLength > 0){
        fileStream.Write(downloadedBytes, 0, dataLength);
      }
      offset += dataLength;

      return true;
    }

    protected override void CompleteContent(){
      CloseAndDisposeFileStream();
    }

    public override void Dispose(){
      CloseAndDisposeFileStream();
      base.Dispose();
    }

    protected override void ReceiveContentLength(int contentLength){
      downloadFileLength = contentLength;
    }

    /// <summary>
    /// Reports 0 until a content length arrives; for example, 524,288 of 1,048,576 bytes gives 0.5.
    /// </summary>
    protected override float GetProgress(){
      if (downloadFileLength == 0){
        return 0f;
      }
      return (float)offset / downloadFileLength;
    }
    /// <summary>
    /// Nulling the stream makes a second call a no-op, since CompleteContent and Dispose can both
    /// run.
    /// </summary>
    private void CloseAndDisposeFileStream(){
      if (fileStream != null){
        fileStream.Flush();
        fileStream.Close();
        fileStream = null;
      }
    }
  }
}
