using UnityEngine;
using UnityEngine.Networking;

namespace RenmeTra.Network.Api
{
    /// <summary>
    /// API を提供するサーバーの汎用処理を組み込んだ基底クラス
    /// </summary>
    /// <typeparam name="TRequest">リクエスト</typeparam>
    /// <typeparam name="TResponse">レスポンス</typeparam>
    public class ApiBase<TRequest, TResponse> : IApi where TRequest : ApiRequestParameter, new() where TResponse : ApiResponse, new()
    {
        private readonly ApiRequestParameter requestParameter;

        private ApiResponse responseObject;

        public ApiBase()
        {
            // The fields are typed as the base classes. Request and Response cast them back to
            // TRequest and TResponse.
            requestParameter = new TRequest();
            responseObject = new TResponse();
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
        /// The object passed in must be a TResponse, or the Response getter will throw an
        /// InvalidCastException.
        /// </summary>
        public void SetResponse(ApiResponse response)
        {
            responseObject = response;
        }

        /// <summary>
        /// InputParamをキャストつきで取得する
        /// </summary>
        public TRequest Request
        {
            get
            {
                return (TRequest)requestParameter;
            }
        }

        /// <summary>
        /// Responseをキャストつきで取得する
        /// </summary>
        public TResponse Response
        {
            get
            {
                return (TResponse)responseObject;
            }
        }
    }
}
