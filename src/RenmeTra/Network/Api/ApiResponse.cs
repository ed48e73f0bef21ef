/*
 * Holds the result fields that ApiManager fills in after each request. They are [NonSerialized],
 * so JsonUtility leaves them out of ToJson, and overwriting the object from a JSON body does not
 * change them.
 */
using System;
using UnityEngine;

namespace RenmeTra.Network.Api
{
    /// <summary>
    ///APIのレスポンスに必要な情報を格納するクラス
    /// </summary>
    [Serializable]
    public class ApiResponse
    {
        /// <summary>
        /// ステータスコード
        /// </summary>
        [NonSerialized]
        public long ResponseCode;

        /// <summary>
        /// エラーが発生したかどうか
        /// </summary>
        [NonSerialized]
        public bool IsError;

        [NonSerialized]
        public bool IsTimeOut;

        /// <summary>
        /// エラーメッセージ
        /// </summary>
        [NonSerialized]
        public string ErrorMessage;

        /// <summary>
        /// Resets the status fields but not IsError, which RequestingApi sets itself after calling
        /// this.
        /// </summary>
        public void Initialize()
        {
            ResponseCode = 0;
            IsTimeOut = false;
            ErrorMessage = string.Empty;
        }

        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
