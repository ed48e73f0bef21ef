/*
 * Holds the data sent with a request. ApiManager assigns RequestId just before sending.
 * GetRequestParameter builds the form fields used for non-JSON-RPC requests, and subclasses can
 * merge their own fields with the base ones through CombineParameters.
 */
using System;
using System.Collections.Generic;

namespace RenmeTra.Network.Api
{
    /// <summary>
    /// APIのリクエストに必要な情報を格納するクラス
    /// </summary>
    [Serializable]
    public class ApiRequestParameter
    {
        public int RequestId
        {
            get;
            set;
        } = 0;

        /// <summary>
        /// リクエストのパラメータを取得する。Keyが文字列で、ValueはFormに渡すパラメータ
        /// </summary>
        public virtual Dictionary<string, object> GetRequestParameter()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            // The id is sent as a string form field named "RequestId".
            result.Add("RequestId", RequestId.ToString());
            return result;
        }

        protected static Dictionary<string, object> CombineParameters(Dictionary<string, object> parentParemeters, Dictionary<string, object> additionalParameters)
        {
            // When a key exists in both, the parent's value wins. The parent dictionary is changed
            // in place and returned.
            foreach (KeyValuePair<string, object> additionalParameter in additionalParameters)
            {
                if (!parentParemeters.ContainsKey(additionalParameter.Key))
                {
                    parentParemeters.Add(additionalParameter.Key, additionalParameter.Value);
                }
            }

            return parentParemeters;
        }
    }
}
