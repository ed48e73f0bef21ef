using UnityEngine;
using UnityEngine.Networking;

namespace RenmeTra.Network.Api
{
    /// <summary>
    /// API を提供するサーバーの汎用処理を組み込んだ基底クラス
    /// </summary>
    /// <typeparam name="T">リクエスト</typeparam>
    /// <typeparam name="T2">レスポンス</typeparam>
    public class ApiBase<T, T2> : IApi where T : ApiRequestParameter, new() where T2 : ApiResponse, new()
    {
        private readonly ApiRequestParameter requestParameter;

        private ApiResponse responseObject;

        public ApiBase()
        {
            // The fields are typed as the base classes. Request and Response cast them back to T
            // and T2.
            requestParameter = new T();
            responseObject = new T2();
        }

        /// <summary>
        /// URL
        /// </summary>
        public virtual string Url
        {
            get
            {
                // Empty by default; each subclass supplies its own endpoint.
                return string.Empty;
            }
        }

        public bool Cancelled { get; set; }

        /// <summary>
        /// ゲーム開発者が直接使わない場合は、Requestを使う事。キャストが必要。例：(LoginApiRequest)GetRequestParameter()
        /// </summary>
        public ApiRequestParameter GetRequest()
        {
            return requestParameter;
        }

        /// <summary>
        /// ゲーム開発者が直接使わない場合は、Responseを使う事。キャストが必要。例：(LoginApiResponse)GetResponseObject()
        /// </summary>
        public ApiResponse GetResponse()
        {
            return responseObject;
        }

        /// <summary>
        /// The object passed in must be a T2, or the Response getter will throw an
        /// InvalidCastException.
        /// </summary>
        public void SetResponse(ApiResponse response)
        {
            responseObject = response;
        }

        /// <summary>
        /// InputParamをキャストつきで取得する
        /// </summary>
        public T Request
        {
            get
            {
                return (T)requestParameter;
            }
        }

        /// <summary>
        /// Responseをキャストつきで取得する
        /// </summary>
        public T2 Response
        {
            get
            {
                return (T2)responseObject;
            }
        }
    }
}
