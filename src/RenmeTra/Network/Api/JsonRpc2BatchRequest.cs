/*
 * Groups JSON-RPC calls so that ApiManager sends them as one JSON array in a single POST. Add
 * numbers the calls 1, 2, 3 and so on. ApiManager skips body parsing for a batch, so its lazily
 * created ApiResponse gets only the status fields.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RenmeTra.Network.Api
{
    public class JsonRpc2BatchRequest : IApi
    {
        private ApiRequestParameter requestParameter;
        private ApiResponse response;

        private List<IJsonRpc2> apis = new List<IJsonRpc2>();

        /// <summary>
        /// URL
        /// </summary>
        public virtual string Url
        {
            get
            {
                return "http://";
            }
        }

        public ReadOnlyCollection<IJsonRpc2> Apis
        {
            get
            {
                // Each call wraps the live list without copying it, so later Add calls show up
                // through an earlier wrapper.
                return new ReadOnlyCollection<IJsonRpc2>(apis);
            }
        }

        public bool Cancelled { get; set; }

        public void Add(IJsonRpc2 api)
        {
            // Ids follow insertion order: the first call gets 1 and the second gets 2. After Clear
            // the numbering starts again at 1.
            api.Id = apis.Count + 1;
            apis.Add(api);
        }

        public void Clear()
        {
            apis.Clear();
        }

        /// <summary>
        /// ゲーム開発者が直接使わない場合は、Requestを使う事。キャストが必要。例：(LoginApiRequest)GetRequestParameter()
        /// </summary>
        public ApiRequestParameter GetRequest()
        {
            // Created lazily as a plain ApiRequestParameter, which carries the RequestId that
            // ApiManager assigns.
            if (requestParameter == null)
            {
                requestParameter = new ApiRequestParameter();
            }

            return requestParameter;
        }

        /// <summary>
        /// ゲーム開発者が直接使わない場合は、Responseを使う事。キャストが必要。例：(LoginApiResponse)GetResponseObject()
        /// </summary>
        public ApiResponse GetResponse()
        {
            if (response == null)
            {
                response = new ApiResponse();
            }

            return response;
        }

        public void SetResponse(ApiResponse response)
        {

        }
    }
}
