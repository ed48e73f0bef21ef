/*
 * Serialized table of ID and text pairs for one language, queried by ID through GetText.
 */
using UnityEngine;

namespace RenmeTra.Data.Localize
{
    /// <summary>
    /// ローカライズのデータ
    /// </summary>
    public class LocalizeTextData : ScriptableObject
    {
        /// <summary>
        /// テキストデータのモデル
        /// </summary>
        [System.Serializable]
        public class TextData
        {
            /// <summary>
            /// テキストデータのID
            /// </summary>
            public long id;
            /// <summary>
            /// テキスト
            /// </summary>
            public string text;
        }

        [SerializeField] private TextData[] textData;

        /// <summary>
        /// 指定したIDのテキストを取得する
        /// </summary>
        /// <returns></returns>
        public string GetText(long textId)
        {
            // Linear search: the first entry with the ID wins, and a missing ID returns Not found
            // followed by the ID, e.g. Not found 42.
            var text = "Not found " + textId;
            for (var i = 0; i < this.textData.Length; i++) {
                if (this.textData[i].id == textId) {
                    text = this.textData[i].text;
                    break;
                }
            }
            return text;
        }
    }
}
