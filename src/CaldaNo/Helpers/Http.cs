/*
 * Wraps one shared HttpClient for GET, POST, JSON fetching and file downloads. The static
 * constructor builds the client around a ProgressMessageHandler. Its send and receive events are
 * forwarded to the settable UploadProgress and DownloadProgress callbacks, so one callback of each
 * kind sees every request in flight. Get and Post return the body text and throw on a non-success
 * status. The FetchJson overloads deserialize that text, and DownloadFile writes the body into the
 * storage folder.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Handlers;
using System.Threading.Tasks;
using Xamarin.Forms;
using PCLStorage;

namespace CaldaNo.Helpers {

	class Http {
		private static HttpClient client;
		public delegate void ProgressDelegate(long bytes, long? totalBytes);
		private static Http.ProgressDelegate _downloadProgress;
		public static Http.ProgressDelegate DownloadProgress {
			get { return _downloadProgress; }
			set {
				_downloadProgress = value;
			}
		}
		private static Http.ProgressDelegate _uploadProgress;
		public static Http.ProgressDelegate UploadProgress {
			get { return _uploadProgress; }
			set {
				_uploadProgress = value;
			}
		}
		private static ProgressMessageHandler progressHandler = new ProgressMessageHandler();

		static Http() {

			progressHandler.HttpReceiveProgress += OnDownloadProgress;
			progressHandler.HttpSendProgress += OnUploadProgress;

			// An IPlatformTools implementation must be registered with DependencyService before
			// Http is first used. The resulting User-Agent reads as name/version (platform).
			string version = DependencyService.Get<IPlatformTools>().GetVersion();
			client = HttpClientFactory.Create(progressHandler);
			client.DefaultRequestHeaders.Add("User-Agent", Configuration.name + "/" + version + " (" + Device.RuntimePlatform + ")");
			// Allows a single request up to two hours instead of HttpClient's default of 100
			// seconds.
			client.Timeout = TimeSpan.FromMinutes(120);
		}

		static void OnDownloadProgress(object sender, HttpProgressEventArgs e) {
			// The callback is read at event time, so assigning null stops reports. TotalBytes is
			// null when the length is unknown.
			if (DownloadProgress != null) DownloadProgress(e.BytesTransferred, e.TotalBytes);
		}

		static void OnUploadProgress(object sender, HttpProgressEventArgs e) {
			if (UploadProgress != null) UploadProgress(e.BytesTransferred, e.TotalBytes);
		}
		
		public static async Task<string> Get(string url) {
			using (HttpResponseMessage response = await client.GetAsync(url)) {
				response.EnsureSuccessStatusCode();
				return await response.Content.ReadAsStringAsync();
			}
		}

		public static async Task<string> Post(string url, HttpContent data) {
			using (HttpResponseMessage response = await client.PostAsync(url, data)) {
				response.EnsureSuccessStatusCode();
				return await response.Content.ReadAsStringAsync();
			}
		}

		/// <summary>
		/// StringContent sends the text with a plain-text content type.
		/// </summary>
		public static async Task<string> Post(string url, string data) {
			var content = new StringContent(data);
			return await Post(url, content);
		}

		/// <summary>
		/// Sends the pairs form-url-encoded, as key=value joined by ampersands.
		/// </summary>
		public static async Task<string> Post(string url, List<KeyValuePair<string, string>> data) {
			var content = new FormUrlEncodedContent(data);
			return await Post(url, content);
		}

		public static async Task<T> FetchJson<T>(string url) {
			var data = await Get(url);
			return JsonConvert.DeserializeObject<T>(data);
		}

		public static async Task<T> FetchJson<T>(string url, List<KeyValuePair<string, string>> data) {
			var dataout = await Post(url, data);
			return JsonConvert.DeserializeObject<T>(dataout);

		}

		public static async Task<T> FetchJson<T>(string url, HttpContent data) {
			var dataout = await Post(url, data);
			return JsonConvert.DeserializeObject<T>(dataout);

		}

		/// <summary>
		/// Returns false instead of throwing on any network, status or file error. The destination
		/// is a name inside Storage.folder, and an existing file is replaced; a failed status
		/// returns before any file is created.
		/// </summary>
		public static async Task<bool> DownloadFile(string url, string destination) {
			try {
				using (HttpResponseMessage response = await client.GetAsync(url)) {
					response.EnsureSuccessStatusCode();
					IFile file = await Storage.folder.CreateFileAsync(destination, CreationCollisionOption.ReplaceExisting);
					using (System.IO.Stream stream = await file.OpenAsync(FileAccess.ReadAndWrite)) {
						await response.Content.CopyToAsync(stream);
					}
				}
			} catch (Exception) {
				return false;
			}
			return true;
		}
	}
}
