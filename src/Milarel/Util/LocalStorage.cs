/*
 * Persists small values in two ways: strings under keys in Unity PlayerPrefs, and byte arrays as
 * files in a folder under Application.persistentDataPath. A file write first goes to a temporary
 * file, which is then renamed into place. Because File.Move cannot overwrite, the previous file is
 * first moved aside to a .old name, so a complete old or new copy stays on disk throughout the
 * swap. Reads return null for a missing file, and deletes do nothing when the file does not exist.
 */
using System.IO;
using UnityEngine;

namespace Milarel.Util
{
    public class LocalStorage
    {
        /// <summary>
        /// Subfolder name under the persistent data path. Every file method builds its paths from
        /// it, so changing it hides files saved under the old name.
        /// </summary>
        private static string storageDirectoryName = "LocalStorage";

        #region PlayerPrefs

        /// <summary>
        /// ローカルストレージに値を書き込む
        /// </summary>
        /// <param name="key">キー値</param>
        /// <param name="value">書き込む値</param>
        public static void WriteToPrefs(string key, string value)
        {
            // Save writes PlayerPrefs to disk right away instead of waiting for the application to
            // quit, so the value survives a crash right after the write.
            PlayerPrefs.SetString(key, value);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// ローカルストレージから値を読み込む
        /// </summary>
        /// <param name="key">キー値</param>
        /// <returns>読み込んだ値 / 該当がない場合は空文字列(string.Empty)を返す。</returns>
        public static string ReadFromPrefs(string key)
        {
            // A stored empty string and a missing key both come back as string.Empty, so callers
            // cannot tell them apart.
            return PlayerPrefs.GetString(key, string.Empty);
        }

        /// <summary>
        /// ローカルストレージから値を削除する
        /// </summary>
        /// <param name="key">キー値</param>
        public static void DeleteFromPrefs(string key)
        {
            PlayerPrefs.DeleteKey(key);
        }

        #endregion

        #region ByteFile

        /// <summary>
        /// ストレージディレクトリ名を取得
        /// </summary>
        /// <returns>ストレージディレクトリ名</returns>
        private static string GetStorageDirectory()
        {
            return Application.persistentDataPath + "/" + storageDirectoryName;
        }

        /// <summary>
        /// 書き込むデータをバイナリ化
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="value">書き込むデータ</param>
        public static void WriteToFile(string fileName, byte[] value)
        {
            // ストレージディレクトリパスを結合
            var directoryName = GetStorageDirectory();
            // Example: fileName "save.dat" gives save.dat.tmp for the new bytes and save.dat.old
            // for the previous copy, both in the same folder.
            var filePath = directoryName + "/" + fileName;

            var oldFilePath = filePath + ".old";
            // WriteByte is called with overWrite true for this path. A .tmp left by an interrupted
            // save is therefore replaced; otherwise WriteByte would return early and the stale
            // temp content would be renamed into place.
            var tempFilePath = filePath + ".tmp";

            // ストレージディレクトリが存在しない場合は作成
            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            // 一時ファイルを作成
            WriteByte(value, tempFilePath, true);

            // 同名のファイルが存在する場合は名前を変更する(リネームに失敗した古いファイルは消えちゃう)
            if (File.Exists(filePath))
            {
                // File.Move fails if the target exists, so the current file is moved aside first,
                // after a leftover .old from an earlier interrupted save is deleted.
                if (File.Exists(oldFilePath))
                {
                    File.Delete(oldFilePath);
                }
                File.Move(filePath, oldFilePath);
            }

            // 一時ファイルを正規のファイル名に変更する
            File.Move(tempFilePath, filePath);

            // リネームに失敗した古いファイルを削除する
            if (File.Exists(oldFilePath))
            {
                // This also removes a stray .old left from an earlier save when no current file
                // existed, because the branch above only deletes .old when the main file is
                // present.
                File.Delete(oldFilePath);
            }
        }


        /// <summary>
        /// バイナリファイルを読み込み
        /// </summary>
        /// <param name="fileName">読み込むファイル名</param>
        public static byte[] ReadBytesFromFile(string fileName)
        {
            var directoryName = GetStorageDirectory();
            var filePath = directoryName + "/" + fileName;
            // Returns null, not an empty array, when the file is absent, so callers must check for
            // null before using the result.
            return ReadByte(filePath);
        }

        /// <summary>
        /// (バイナリ)ファイルを削除する
        /// </summary>
        /// <param name="fileName">削除するファイル名</param>
        public static void DeleteFile(string fileName)
        {
            var directoryName = GetStorageDirectory();
            var filePath = directoryName + "/" + fileName;
            if (File.Exists(filePath))
            {
                // Only the main file is removed; any .tmp or .old siblings are left in place.
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// バイナリファイルを書き込み
        /// </summary>
        /// <param name="bytes">バイト</param>
        /// <param name="path">パス</param>
        /// <param name="overWrite">上書きを許可する</param>
        private static void WriteByte(byte[] bytes, string path, bool overWrite = false)
        {
            var writeFile = new FileInfo(path);

            // With overWrite false, an existing file is kept untouched and the bytes are dropped
            // without any error.
            if (writeFile.Exists && !overWrite)
            {
                return;
            }

            // FileInfo.Create truncates an existing file, so a shorter payload leaves no trailing
            // bytes from the previous content. The using block disposes the stream even if Write
            // throws.
            using (var writeStream = writeFile.Create())
            {
                writeStream.Write(bytes, 0, bytes.Length);
                writeStream.Flush();
                writeStream.Close();
            }
        }

        /// <summary>
        /// バイナリファイルを読み込み
        /// </summary>
        /// <param name="path">パス</param>
        /// <returns>読み込んだデータ</returns>
        private static byte[] ReadByte(string path)
        {
            var loadFile = new FileInfo(path);

            if (!loadFile.Exists)
            {
                return null;
            }

            using (var loadStream = loadFile.OpenRead())
            {
                // The buffer is sized from the stream length, so a zero-length file gives an empty
                // array rather than null.
                var loadBytes = new byte[loadStream.Length];

                // 読み込み
                loadStream.Read(loadBytes, 0, loadBytes.Length);
                loadStream.Flush();
                loadStream.Close();
                return loadBytes;
            }
        }

        #endregion
    }
}
