/*
 * Sends API requests one at a time. Request queues an IApi with its callback. BeginNextRequest
 * dequeues it, stamps an increasing RequestId and starts the RequestingApi coroutine, whose
 * completion runs the callback and then moves to the next queued api. The body is a JSON-RPC
 * array, a single JSON-RPC object or a form POST, depending on the api type, and the status, error
 * and JSON body are written into the api's own response object. Cancelling only flags the api and
 * drops its callback, and cancelled apis are skipped when they are dequeued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace RenmeTra.Network.Api
{
    public class ApiManager : MonoBehaviour
    {
        /// <summary>
        /// Static, so ids keep increasing across every request sent by any instance, starting at 0.
        /// </summary>
        private static int requestId;

        [SerializeField]
        protected bool outputDebugLogForEditor = default;

        private const float TimeOutSec = 10f;
        private readonly Queue<IApi> apis = new Queue<IApi>();
        private readonly Dictionary<IApi, Action<IApi>> callbacks = new Dictionary<IApi, Action<IApi>>();

        private IApi currentRequestingApi;
        private static ApiManager instance;

        public static ApiManager GetInstance()
        {
            if (instance == null)
            {
                // Reuses an ApiManager already present in the loaded scene before creating a new
                // GameObject for one.
                instance = FindObjectOfType<ApiManager>();
                if (instance == null)
                {
                    GameObject gameObject = new GameObject();
                    gameObject.name = "ApiManager";
                    instance = gameObject.AddComponent<ApiManager>();
                }
            }

            return instance;
        }

        /// <summary>
        /// リクエストを送るメソッド
        /// </summary>
        /// <param name="api">リクエストを保持したAPIクラスを渡す</param>
        /// <param name="onComplete">リクエストの返答で呼ばれる</param>
        public void Request(IApi api, Action<IApi> onComplete)
        {
            // Both the requests waiting in the queue and the one being sent count as already
            // requested.
            if (apis.Contains(api) || currentRequestingApi == api)
            {
                Debug.LogError("Already Requesting Api");
                return;
            }

            // A request cancelled earlier is sent again.
            api.Cancelled = false;
            apis.Enqueue(api);
            // Dictionary.Add throws if this api still has an entry in callbacks.
            callbacks.Add(api, onComplete);

            // If a request is already in flight, the api just waits in the queue; the running
            // request's completion starts it.
            if (currentRequestingApi == null)
            {
                BeginNextRequest();
            }
        }

        /// <summary>
        /// リクエストをキャンセルするメソッド
        /// ※レスポンスは破棄される。
        /// </summary>
        /// <param name="api">キャンセルしたいAPIのインスタンス</param>
        public void CancelRequest(IApi api)
        {
            // A cancelled api that is in flight still runs to completion and still advances the
            // queue, but no callback is found for it.
            api.Cancelled = true;

            if (callbacks.ContainsKey(api))
            {
                callbacks.Remove(api);
            }
        }

        /// <summary>
        /// すべてのリクエストをキャンセルする
        /// </summary>
        public void CancelAllRequest()
        {
            //現在通信している通信を一度停止する
            if (currentRequestingApi != null)
            {
                CancelRequest(currentRequestingApi);
                // Clearing the current api makes the in-flight coroutine's completion return
                // early, and nothing starts the next queued api until Request is called again.
                currentRequestingApi = null;
            }

            foreach (var apiPair in callbacks)
            {
                // Queued apis stay in the queue flagged as cancelled, and BeginNextRequest
                // discards them when it reaches them.
                apiPair.Key.Cancelled = true;
            }

            callbacks.Clear();
        }

        /// <summary>
        /// 通信待機中のリクエストを送信する
        /// </summary>
        private void BeginNextRequest()
        {
            if (apis.Count <= 0)
            {
                return;
            }

            currentRequestingApi = apis.Dequeue();
            if (currentRequestingApi.Cancelled)
            {
                // Cleared before recursing, so when only cancelled apis remain, the manager ends
                // idle with no current request.
                currentRequestingApi = null;
                BeginNextRequest();
                return;
            }

            currentRequestingApi.GetRequest().RequestId = requestId;
            requestId = requestId + 1;

            // Captured so the completion can tell whether it still belongs to the current request.
            var requestingApi = currentRequestingApi;
            StartCoroutine(RequestingApi(currentRequestingApi, () =>
            {
                // CancelAllRequest sets this to null while a request is in flight, and a new request
                // may have started since; that request's completion then stops here.
                if (currentRequestingApi != requestingApi)
                {
                    return;
                }

                if (callbacks.ContainsKey(currentRequestingApi))
                {
                    if (callbacks[currentRequestingApi] != null)
                    {
                        // Runs while this api is still current: a new api requested from inside
                        // the callback is queued and sent by the BeginNextRequest below, but
                        // requesting the same api again is rejected as already requesting.
                        callbacks[currentRequestingApi](currentRequestingApi);
                    }

                    callbacks.Remove(currentRequestingApi);
                }

                currentRequestingApi = null;
                BeginNextRequest();
            }, TimeOutSec));
        }

        /// <summary>
        /// リクエストを非同期で送信し、その完了を待ってからコールバックを呼ぶコルーチン
        /// </summary>
        /// <param name="api">リクエストを保持したAPIクラスを渡す</param>
        /// <param name="onCompleteRequest">レスポンスが帰ってきたら呼ばれる</param>
        protected virtual IEnumerator RequestingApi(IApi api, Action onCompleteRequest, float timeOutSec)
        {
            UnityWebRequest webRequest = CreateWebRequest(api);

            UnityWebRequestAsyncOperation asyncOperation = webRequest.SendWebRequest();

            float downloadedProgress = 0;
            float beforeTime = Time.realtimeSinceStartup;
            bool timeOuted = false;
            while (!asyncOperation.isDone)
            {
                // The timeout counts time without progress, not total time. If progress reaches
                // 0.3 at 2 s and then stalls, the request times out just after 12 s with the 10 s
                // limit.
                if (asyncOperation.progress > downloadedProgress)
                {
                    //前回のプログレスから進行していれば、時間をリセット
                    downloadedProgress = asyncOperation.progress;
                    beforeTime = Time.realtimeSinceStartup;
                }
                else if ((Time.realtimeSinceStartup - beforeTime) > timeOutSec)
                {
                    timeOuted = true;
                    break;
                }

                yield return null;
            }

            //レスポンスのセット
            api.GetResponse().Initialize();
            api.GetResponse().IsTimeOut = timeOuted;
            if (!api.GetResponse().IsTimeOut)
            {
                api.GetResponse().ResponseCode = webRequest.responseCode;
                // isNetworkError covers only connection failures, so an HTTP error status such as
                // 500 leaves IsError false and the body is still deserialized; callers must check
                // ResponseCode.
                api.GetResponse().IsError = webRequest.isNetworkError;
                if (webRequest.isNetworkError)
                {
                    api.GetResponse().ErrorMessage = webRequest.error;
                }
                else
                {
                    DeserializeResponse(webRequest, api);
                }
            }
            else
            {
                api.GetResponse().IsError = false;
                // A timeout is reported as status 408 with IsError false, so callers tell it apart
                // through IsTimeOut.
                api.GetResponse().ResponseCode = 408;
            }

            //リソースを解放
            webRequest.Dispose();

            //処理を戻す
            onCompleteRequest();
        }

        protected virtual UnityWebRequest CreateWebRequest(IApi api)
        {
            UnityWebRequest webRequest = null;

            // The batch is tested first so that it is sent as an array of its member calls.
            if (api is JsonRpc2BatchRequest)
            {
                JsonRpc2BatchRequest jsonRpc2BatchRequest = (JsonRpc2BatchRequest)api;
                string requestString = CreateJsonRpcRequestString(jsonRpc2BatchRequest.Apis);

                webRequest = new UnityWebRequest(api.Url, UnityWebRequest.kHttpVerbPOST);
                var uploadData = System.Text.Encoding.UTF8.GetBytes(requestString);
                webRequest.uploadHandler = new UploadHandlerRaw(uploadData) { contentType = "application/json" };
                webRequest.downloadHandler = new DownloadHandlerBuffer();
            }
            else if (api is IJsonRpc2)
            {
                IJsonRpc2 jsonRpc2 = (IJsonRpc2)api;
                string requestString = CreateJsonRpcRequestString(jsonRpc2);

                webRequest = new UnityWebRequest(api.Url, UnityWebRequest.kHttpVerbPOST);
                var uploadData = System.Text.Encoding.UTF8.GetBytes(requestString);
                webRequest.uploadHandler = new UploadHandlerRaw(uploadData) { contentType = "application/json" };
                webRequest.downloadHandler = new DownloadHandlerBuffer();
            }
            else
            {
                WWWForm form = new WWWForm();
                foreach (var requestParameter in api.GetRequest().GetRequestParameter())
                {
                    // Each value is sent through ToString, so a null value throws a
                    // NullReferenceException.
                    form.AddField(requestParameter.Key, requestParameter.Value.ToString());
                }

                webRequest = UnityWebRequest.Post(api.Url, form);
                webRequest.downloadHandler = new DownloadHandlerBuffer();
            }

            return webRequest;
        }

        protected string CreateJsonRpcRequestString(ReadOnlyCollection<IJsonRpc2> jsonRpcApis)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("[");
            // Commas go only between elements. Three calls give "[a,b,c]", and an empty batch
            // gives "[]".
            for (int i = 0; i < jsonRpcApis.Count; i++)
            {
                builder.Append(CreateJsonRpcRequestString(jsonRpcApis[i]));

                if (i < jsonRpcApis.Count - 1)
                {
                    builder.Append(",");
                }
            }
            builder.Append("]");

            return builder.ToString();
        }

        protected string CreateJsonRpcRequestString(IJsonRpc2 jsonRpcApi)
        {
            // params comes from JsonUtility.ToJson of the request object, which writes
            // serializable fields but not properties, so RequestId is not sent.
            return string.Format("{{\"jsonrpc\": \"2.0\", \"method\": \"{0}\", \"params\": {1}, \"id\": {2}}}",
                jsonRpcApi.Method, JsonUtility.ToJson(jsonRpcApi.GetRequest()), jsonRpcApi.Id);
        }

        protected virtual void DeserializeResponse(UnityWebRequest request, IApi api)
        {
            if (request.downloadHandler == null)
            {
                Debug.LogError("No Response.");
                return;
            }

            string contentType = request.GetResponseHeader("Content-Type");
            // The body is read only when the Content-Type header contains application/json. A
            // batch is skipped, so it gets only the status fields.
            if(contentType != null && contentType.Contains("application/json"))
            {
                if(!(api is JsonRpc2BatchRequest))
                {
                    // The body is overwritten into the existing response object. Its
                    // [NonSerialized] status fields, set just before, are left as they are.
                    JsonUtility.FromJsonOverwrite(request.downloadHandler.text, api.GetResponse());
                }
            }
        }

        public void Dispose()
        {
            CancelAllRequest();
            // CancelAllRequest leaves the cancelled apis queued, so the queue is emptied here as
            // well.
            apis.Clear();
            callbacks.Clear();
        }

        private void OnDestroy()
        {
            Dispose();
        }
    }
}
