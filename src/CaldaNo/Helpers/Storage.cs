/*
 * Manages the app's storage folder, which holds settings, project definitions (.project), records
 * (.record) and their voucher media. Initialize must run first: it obtains storage permission and
 * sets root and folder, which the other methods use. Projects are downloaded, parsed (converting
 * an older format that keeps boundaries in a list of dictionaries) and loaded with their taxon and
 * boundary trees linked. Records are loaded with conversion from an older single-voucher format,
 * saved with their vouchers moved beside them, and deleted by uuid prefix.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;
using PCLStorage;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.Linq;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace CaldaNo.Helpers {
	public static class Storage {
		private static bool _initialized = false;
		public static bool Initialized {
			get {
				return _initialized;
			}
			private set {
				_initialized = value;
			}
		}

		public static IFolder root;
		public static IFolder folder;

		public static string Path {
			get { return folder.Path; }
		}

		/// <summary>
		/// Does its work once; after a successful pass, later calls return true without checking
		/// again. If permission is refused, or on any exception, the app is asked to quit, and an
		/// empty platform path shows an alert and quits as well. The folder is named after
		/// Configuration.name. It sits under the platform path, or under local storage when that
		/// path yields no folder, and receives a .nomedia file.
		/// </summary>
		public static async Task<bool> Initialize() {

			if (!_initialized) {
				try {
					var writeStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
					if (writeStatus != PermissionStatus.Granted) {
						if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage)) await Util.Alert("Need Permission", "Permission is needed to save record files.");
						writeStatus = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
					}
					if (writeStatus == PermissionStatus.Granted) {
						var path = DependencyService.Get<IPlatformTools>().GetStoragePath();
						if (string.IsNullOrEmpty(path)) {
							await Util.Alert("Error", "External storage is currently unavailable. If your devices is plugged into to computer, please remove it and run the app again.");
							Util.Quit();
						}
						var res = await FileSystem.Current.GetFolderFromPathAsync(path);
						root = res ?? FileSystem.Current.LocalStorage;
						folder = await root.CreateFolderAsync(Configuration.name, CreationCollisionOption.OpenIfExists);
						await folder.CreateFileAsync(".nomedia", CreationCollisionOption.ReplaceExisting);
					} else {
						await Util.Alert("Error", "The app can not function without permission to save files.  Exiting.");
						Util.Quit();
					}
				} catch (Exception) {
					Util.Quit();
					return false;
				}
				_initialized = true;
			}
			return true;
		}

		/// <summary>
		/// True only for a file; a folder with the same name gives false.
		/// </summary>
		public static async Task<bool> Exists(string fileName) {
			return (await folder.CheckExistsAsync(fileName) == ExistenceCheckResult.FileExists);
		}

		/// <summary>
		/// Takes a full path, not a name inside folder, and returns null when no file is found
		/// there.
		/// </summary>
		public static async Task<Stream> OpenFile(string fileName, PCLStorage.FileAccess access) {
			var file = await FileSystem.Current.GetFileFromPathAsync(fileName);
			if (file == null) return null;
			return await file.OpenAsync(access);
		}

		/// <summary>
		/// The name is relative to folder. A missing file or any other error gives false.
		/// </summary>
		public static async Task<bool> Delete(string fileName) {
			try {
				var file = await folder.GetFileAsync(fileName);
				await file.DeleteAsync();
				return true;
			} catch (Exception) {
				return false;
			}
		}

		/// <summary>
		/// Same as Delete but with a full path.
		/// </summary>
		public static async Task<bool> DeleteFromPath(string path) {
			try {
				var file = await FileSystem.Current.GetFileFromPathAsync(path);
				await file.DeleteAsync();
				return true;
			} catch (Exception) {
				return false;
			}
		}

		public static async Task<List<IFile>> ListFilesByExtension(string extension) {
			var records = new List<IFile>();
			IList<IFile> files = await folder.GetFilesAsync();
			// The extension match is exact and case-sensitive, so "x.PROJECT" is skipped. The
			// result is sorted by file name.
			foreach (IFile f in files) if (System.IO.Path.GetExtension(f.Path) == "." + extension) records.Add(f);
			return records.OrderBy(r => r.Name).ToList();
		}

		/// <summary>
		/// Tries the current Project format first. Only a JsonSerializationException marks the data
		/// as ProjectV1; other parse errors propagate. The uuid is not set here, so callers assign
		/// it.
		/// </summary>
		public static Models.Projects.Project ParseProject(string data) {
			var old = false;
			var project = new Models.Projects.Project();
			try {
				project = JsonConvert.DeserializeObject<Models.Projects.Project>(data);
			} catch (JsonSerializationException) {
				old = true;
			}
			if (old) {
				var projectOld = JsonConvert.DeserializeObject<Models.Projects.ProjectV1>(data);
				projectOld.boundary = new Dictionary<int, Models.Projects.Boundary>();
				// Flattens the boundary list into one dictionary whose ids are made unique as
				// index * 1000000 + original id, keeping the original id in realId. Parents point
				// one index up: at index 2, id 7 with parent 3 becomes id 2000007 with parent
				// 1000003. Index 0 keeps its parent unchanged.
				for (int i = 0; i < projectOld.boundaryV1.Count; i++) {
					foreach (KeyValuePair<int, Models.Projects.Boundary> item in  projectOld.boundaryV1[i]) {
						item.Value.realId = item.Key;
						item.Value.id = i * 1000000 + item.Key;
						item.Value.parent = i == 0 ? item.Value.parent : (i - 1) * 1000000 + item.Value.parent;
						projectOld.boundary.Add(item.Value.id, item.Value);
					}
				}
				// Only these fields are copied; all others keep the Project defaults.
				project.name = projectOld.name;
				project.description = projectOld.description;
				project.submissionUrl = projectOld.submissionUrl;
				project.logo = projectOld.logo;
				project.requireVoucher = projectOld.requireVoucher;
				project.requireAccuracy = projectOld.requireAccuracy;
				project.requireId = projectOld.requireId;
				project.group = projectOld.group;
				project.taxon = projectOld.taxon;
				project.fields = projectOld.fields;
				project.boundary = projectOld.boundary;
				project.multipleVouchers = projectOld.multipleVouchers;
				project.allowAudio = projectOld.allowAudio;
			}
			return project;
		}

		/// <summary>
		/// Steps run in order: fetch and parse, write &lt;uuid&gt;.project, replace the settings
		/// entry while keeping its recent taxa, then fetch or remove the logo. Settings change in
		/// memory only and are not saved. Any failure returns false, possibly after earlier steps
		/// have already taken effect.
		/// </summary>
		public static async Task<bool> DownloadProject(string uuid, string url) {
			try {
				var data = await Http.Get(url);
				var project = ParseProject(data);
				project.uuid = uuid;
				var filename = uuid + ".project";
				var file = await folder.CreateFileAsync(filename, CreationCollisionOption.ReplaceExisting);
				await file.WriteAllTextAsync(JsonConvert.SerializeObject(project));
				var entry = new Models.Projects.ProjectEntry() { uuid = uuid, name = project.name, description = project.description, configurationUrl = url, submissionUrl = project.submissionUrl };
				if (Configuration.settings.projects.ContainsKey(uuid)) {
					entry.recentTaxa = Configuration.settings.projects[uuid].recentTaxa;
				}
				Configuration.settings.projects[uuid] = entry;
				if (!string.IsNullOrEmpty(project.logo)) {
					await Http.DownloadFile(project.logo, uuid + ".logo");
				} else {
					await Delete(uuid + ".logo");
					if (Configuration.settings.defaultProject == uuid) {
						await Delete("logo.png");
					}
				}
				// Clears the app's current project and its uuid once the project file has been
				// replaced.
				var app = (App)Application.Current;
				app.currentProject = null;
				app.currentProjectUuid = string.Empty;
				return true;
			} catch (Exception) {
				return false;
			}
		}

		public static async Task<List<IFile>> ListProjects() {
			return await ListFilesByExtension("project");
		}

		/// <summary>
		/// Falls back to the older service-&lt;uuid&gt;.json name when &lt;uuid&gt;.project is
		/// missing. If neither file exists, GetFileAsync throws to the caller.
		/// </summary>
		public static async Task<Models.Projects.Project> LoadProject(string uuid) {
			var filename = uuid + ".project";
			if (!(await Exists(filename))) {
				if (await Exists("service-"+uuid+".json")) {
					filename = "service-"+uuid+".json";
				}
			}
			var file = await folder.GetFileAsync(filename);
			var data = await file.ReadAllTextAsync();
			var project = ParseProject(data);
			project.uuid = uuid;
			// Adds each taxon to its parent's children list and fills an id below 1 from the
			// dictionary key. A parent id that is not in the dictionary leaves the item as a root.
			// The project is parsed fresh on each call, so children are not duplicated.
			if (project.taxon != null) {
				foreach (var taxon in project.taxon) {
					if (taxon.Value.id < 1) taxon.Value.id = taxon.Key;
					if (taxon.Value.parent > 0 && project.taxon.ContainsKey(taxon.Value.parent)) {
						project.taxon[taxon.Value.parent].children.Add(taxon.Key);
					}
				}
			}
			if (project.boundary != null) {
				foreach (var boundary in project.boundary) {
					if (boundary.Value.id < 1) boundary.Value.id = boundary.Key;
					if (boundary.Value.parent > 0 && project.boundary.ContainsKey(boundary.Value.parent)) {
						project.boundary[boundary.Value.parent].children.Add(boundary.Key);
					}
					// Each boundary also gets a back-reference to its project.
					boundary.Value.project = project;
				}
			}
			return project;
		}

		public static async Task<bool> DeleteProject(string uuid) {
			try {
				var filename = uuid + ".project";
				// Deletes service-<uuid>.json if it exists, otherwise <uuid>.project. A missing
				// file or failed deletion returns false.
				if (await Exists("service-"+uuid+".json")) {
					filename = "service-"+uuid+".json";
				}
				var file = await folder.GetFileAsync(filename);
				await file.DeleteAsync();
				return true;
			} catch (Exception) { }
			return false;
		}

		public static async Task<List<IFile>> ListRecords() {
			return await ListFilesByExtension("record");
		}

		/// <summary>
		/// Uses the same exact ".record" match as ListRecords, without sorting or loading the
		/// files.
		/// </summary>
		public static async Task<int> CountRecords() {
			var count = 0;
      		IList<IFile> files = await folder.GetFilesAsync();
      		foreach (IFile f in files) if (System.IO.Path.GetExtension(f.Path) == ".record") count++;
      		return count;
		}

		public static async Task<List<Models.Record>> LoadRecords() {
			var records = new List<Models.Record>();
			IList<IFile> files = await folder.GetFilesAsync();
			foreach (IFile f in files) {
				if (System.IO.Path.GetExtension(f.Path) == ".record") {
					var record = await LoadRecord(f);
					// Records whose project has a settings entry are kept. A record whose project
					// has neither an entry nor a .project file is deleted along with its
					// uuid-prefixed files. A record whose project file exists without an entry is
					// skipped but left on disk.
					if (Configuration.settings.projects.ContainsKey(record.project)) {
						records.Add(record);
					} else if (!(await Exists(record.project + ".project"))) {
						await DeleteRecord(record.uuid);
					}
				}
			}
			return records.OrderBy(r => r.uuid).ToList();
		}

		public static async Task<Models.Record> LoadRecord(string uuid) {
			return await LoadRecord(await folder.GetFileAsync(uuid + ".record"));
		}

		public static async Task<Models.Record> LoadRecord(IFile file) {
			var record = JsonConvert.DeserializeObject<Models.Record>(await file.ReadAllTextAsync());
			// A non-empty service field marks the older record format. It is converted in memory
			// to the current shape, and that shape is written only if SaveRecord is called later.
			if (!string.IsNullOrEmpty(record.service)) {
				record.project = record.service;
				record.service = null;
				// Maps boundary0 through boundary5 to the keys ParseProject builds: boundary2 =
				// "7" sets boundary 2 to 2000007.
				for (int i = 0; i <= 5; i++) {
					var key = "boundary" + i;
					if (record.v1Data.ContainsKey(key) && !string.IsNullOrEmpty(record.v1Data[key].ToString())) {
						var realId = Convert.ToInt32(record.v1Data[key]);
						var realKey = i * 1000000 + realId;
						record.SetBoundary(i, realKey);
					}
				}
				// Every old value is also copied into the record under its key, as a string.
				foreach (var key in record.v1Data.Keys) record[key] = (string)record.v1Data[key];
				if (!string.IsNullOrEmpty(record.voucher)) {
					string fullVoucherPath = System.IO.Path.Combine(Path, record.uuid + "." + record.extension);
					// An mp3 extension makes an audio voucher and anything else a photo. The
					// thumbnail is made at the app's actual width.
					var v = new Models.Voucher(record, fullVoucherPath, record.extension == "mp3" ? Models.Voucher.Type.Audio : Models.Voucher.Type.Photo);
					await DependencyService.Get<IPlatformTools>().CreateThumbnail(v.path, v.thumbnailPath, (int)App.ActualWidth);
					record.vouchers.Add(v);
					record.voucher = null;
				}
			}
			// since record folder can change, get the filename part of path and set it relative to current location.
			foreach (var v in record.vouchers) {
				v.path = System.IO.Path.Combine(Path, System.IO.Path.GetFileName(v.path));
				v.thumbnailPath = System.IO.Path.Combine(Path, System.IO.Path.GetFileName(v.thumbnailPath));
			}
			return record;
		}

		public static async Task<bool> SaveRecord(Models.Record record) {
			// Moves each voucher file into folder as <record uuid>-<voucher uuid><lower-case
			// extension>. A failed move is ignored, but the stored path still points at the
			// destination.
			foreach (Models.Voucher v in record.vouchers) {
				var extension = System.IO.Path.GetExtension(v.path.ToLower());
				var filename = record.uuid + "-" + v.uuid  + extension;
				var destination = PortablePath.Combine(folder.Path, filename);
				if (v.path != destination) {
					IFile file = await FileSystem.Current.GetFileFromPathAsync(v.path);
					try {
						await file.MoveAsync(destination, NameCollisionOption.ReplaceExisting);
					} catch (Exception) {
						//Item didn't move, not a big deal
					}
					v.path = destination;
				}
			}
			// Then writes the record JSON over any previous copy. Errors at this stage propagate
			// rather than returning false.
			var recordFile = await folder.CreateFileAsync(record.uuid + ".record", CreationCollisionOption.ReplaceExisting);
			await recordFile.WriteAllTextAsync(JsonConvert.SerializeObject(record));
			return true;
		}

		public static async Task<bool> DeleteRecord(string uuid) {
			// An empty uuid would prefix-match every file in the folder, so it is refused.
			if (string.IsNullOrEmpty(uuid)) return false;
			IList<IFile> files = await folder.GetFilesAsync();
			foreach (IFile f in files) {
				// Deletes every file whose name starts with uuid, which covers <uuid>.record and
				// the <uuid>-... voucher files.
				if ((f.Name.Length >= uuid.Length) && (f.Name.Substring(0, uuid.Length) == uuid)) await f.DeleteAsync();
			}
			return true;
		}

		/// <summary>
		/// Deletes every .jpg and .m4a file in folder, whether or not a record refers to it. The
		/// extension match is case-sensitive.
		/// </summary>
		public static async Task<bool> CleanOrphanedVouchers() {
			try {
				IList<IFile> files = await folder.GetFilesAsync();
				foreach (IFile f in files) {
					var extension = System.IO.Path.GetExtension(f.Path);
					if ((extension == ".jpg") || (extension == ".m4a")) await f.DeleteAsync();
				}
			} catch (Exception) {
				return false;
			}
			return true;
		}
    }
}
