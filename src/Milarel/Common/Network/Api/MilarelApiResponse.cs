/*
 * Response envelope with the JSON-RPC id, a server timestamp, an optional error and version and
 * token fields.
 */
using System;
using RenmeTra.Network.Api;
namespace Milarel.Common.Network.Api {
	[Serializable]
	public class MilarelApiResponse : ApiResponse {
		[Serializable]
		public class Error {
			public int code;
			public string message;
		}

		public int jsonrpc;

		public int id;

		public long timestamp;

		public Error error;

		public string appVersion;

		public string resourceVersion;

		public string accessToken;

		public MilarelApiResponse() {
		}

		public bool IsApiError {
			get {
				// False when error is missing or its code is 0; any positive or negative code
				// counts.
				return error != null && error.code != 0;
			}
		}
	}
}
