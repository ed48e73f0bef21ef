/*
 * Base request parameters that add a per-instance token, app and resource versions, an access
 * token and a channel id to every call.
 */
using System;
using System.Collections.Generic;
using RenmeTra.Network.Api;

namespace Milarel.Common.Network.Api {
	[Serializable]
	public class MilarelApiRequestParameter : ApiRequestParameter {
		public string requestInstanceToken;

		public int appVersion;

		public string accessToken = string.Empty;

		public string resourceVersion = string.Empty;

		public int channelId;

		public MilarelApiRequestParameter() {
			// A fresh GUID is made for each parameter instance, so reusing one instance reuses its
			// token.
			requestInstanceToken = Guid.NewGuid().ToString();
		}

		public override Dictionary<string, object> GetRequestParameter() {
			Dictionary<string, object> parentParameters = base.GetRequestParameter();
			Dictionary<string, object> additionalParameters = new Dictionary<string, object>{
				{"requestInstanceToken",requestInstanceToken},
				{"appVersion",appVersion},
				{"accessToken",accessToken},
				{"resourceVersion",resourceVersion},
				{"channelId",channelId},
			};
			// Merges the base parameters with these five fields into the dictionary that gets
			// sent.
			return CombineParameters(parentParameters, additionalParameters);
		}
	}
}
