/*
 * Submission reply with ids, a numeric error code and a message.
 */
namespace CaldaNo.Models.Messages {
	class SubmissionResponse {
		public string id { get; set; }
		public string uuid { get; set; }
		public int error { get; set; }
		public string message { get; set; }
	}
}
