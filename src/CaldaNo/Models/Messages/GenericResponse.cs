/*
 * Generic server reply: a success flag plus message and error text.
 */
namespace CaldaNo.Models.Messages {
    class GenericResponse {
        public bool success { get; set; }
        public string message { get; set; }
        public string error { get; set; }
    }
}
