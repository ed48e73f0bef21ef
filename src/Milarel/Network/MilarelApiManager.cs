/*
 * Keeps one session id that travels between requests and responses. Each outgoing request carries
 * the current id in an "AppSID" header when one is known. Each response that carries that header
 * replaces the stored id before the body goes to the base class. AcceptSessionId lets other code
 * set the id directly.
 */
using System;
using System.Collections;
using RenmeTra.Network.Api;
using UnityEngine;
using UnityEngine.Networking;

namespace Milarel.Network
{
	public class MilarelApiManager : ApiManager
	{
		private static MilarelApiManager instance = null;
		private const string sessionKey = "AppSID";
		public string SessionId{ get; private set; }

		[SerializeField]
		protected bool useLocalJsonIfExistsInEditor = false;

		/// <summary>
		/// Reuses any manager already in the scene. A new GameObject is built only when none is
		/// found, and the result is cached in the static field.
		/// </summary>
		public static MilarelApiManager GetInstance()
		{
			if (instance == null) {
				instance = FindObjectOfType<MilarelApiManager>();
				if (instance == null) {
					var obj = new GameObject();
					obj.name = "MilarelApiManager";
					instance = obj.AddComponent<MilarelApiManager>();
				}
			}
			return instance;
		}

		public void AcceptSessionId( string newSessionId)
		{
			SessionId = newSessionId;
		}

		protected override IEnumerator RequestingApi(IApi api, Action onCompleteRequest, float timeOutSec)
		{
			yield return base.RequestingApi(api, onCompleteRequest, timeOutSec);
		}
		

		protected override UnityWebRequest CreateWebRequest(IApi api)
		{
			var request = base.CreateWebRequest(api);
			// A null or empty id adds no header, so requests made before any id is known go out
			// without one.
			if(string.IsNullOrEmpty(SessionId) == false){
				request.SetRequestHeader(sessionKey, SessionId);
			}
			return request;
		}

		protected override void DeserializeResponse(UnityWebRequest request, IApi api)
		{
			// A missing or empty header keeps the previous id. The id is updated before the base
			// class handles the response body.
			var sessionId = request.GetResponseHeader(sessionKey);
			if (string.IsNullOrEmpty(sessionId) == false) {
				SessionId = sessionId;
			}
			base.DeserializeResponse(request, api);
		}
	}
}
