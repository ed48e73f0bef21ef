using RenmeTra.Network.Api;
namespace Milarel.Common.Network.Api {
	public class MilarelApi<T, T2> : ApiBase<T, T2> where T : MilarelApiRequestParameter, new() where T2 : MilarelApiResponse, new() {
		/// <summary>
		/// Both the single and the batch request go to the same endpoint on the application server.
		/// </summary>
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
