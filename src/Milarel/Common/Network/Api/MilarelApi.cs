/*
 * Points every single and batch JSON-RPC call at one HTTPS endpoint built from the application
 * server host constant.
 */
using RenmeTra.Network.Api;
namespace Milarel.Common.Network.Api {
	public class MilarelApi<TRequest, TResponse> : ApiBase<TRequest, TResponse> where TRequest : MilarelApiRequestParameter, new() where TResponse : MilarelApiResponse, new() {
		public override string Url {
			get {
				return "https://" + NetworkConstants.ApplicationServerHost + "/api";
			}
		}
	}

	public class MilarelApiBatchRequest : JsonRpc2BatchRequest {
		public override string Url {
			get {
				return "https://" + NetworkConstants.ApplicationServerHost + "/api";
			}
		}
	}
}
