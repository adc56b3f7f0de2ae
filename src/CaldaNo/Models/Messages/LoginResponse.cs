/*
 * Login reply fields. JsonProperty maps the JSON key configuration_url to configurationUrl; the
 * other fields keep their names.
 */
using Newtonsoft.Json;

namespace CaldaNo.Models.Messages {
	class LoginResponse {

		[JsonProperty("username")]
		public string username { get; set; }

		[JsonProperty("email")]
		public string email { get; set; }

		[JsonProperty("apikey")]
		public string apikey { get; set; }

		[JsonProperty("configuration_url")]
		public string configurationUrl { get; set; }

		[JsonProperty("error")]
		public string error { get; set; }

	}
}
