/*
 * Holds the app-wide settings in a static property and moves them to and from settings.json in the
 * storage folder. LoadSettings reads settings.json if it exists; otherwise it migrates the older
 * config.json plus any .project files on disk, and on a fresh install it keeps the defaults.
 * SaveSettings writes the object back. Storage.Initialize must have set Storage.folder first,
 * since both methods read it.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using System.IO;
using Newtonsoft.Json;
using PCLStorage;
using Xamarin.Forms;

namespace CaldaNo.Helpers {
	class Configuration {
		public static string name { get; set; } = "MobileMapper";
		public static string baseURL { get; set; } = "https://www.records.example";
		public static Models.Settings settings { get; set; } = new Models.Settings();

		/// <summary>
		/// Needs both username and apikey to be non-empty; a null settings object counts as logged
		/// out.
		/// </summary>
		public static bool IsLoggedIn {
			get {
				if (string.IsNullOrEmpty(settings?.username)) return false;
				return !string.IsNullOrEmpty(settings?.apikey);
			}
		}

		public static async Task LoadSettings() {
			try {
				// handle upgrading from old setting format
				if (await Storage.Exists("settings.json")) {
					settings = JsonConvert.DeserializeObject<Models.Settings>(await (await Storage.folder.GetFileAsync("settings.json")).ReadAllTextAsync());
				} else if (await Storage.Exists("config.json")) {
					var oldSettings = JsonConvert.DeserializeObject<Models.SettingsV1>(await (await Storage.folder.GetFileAsync("config.json")).ReadAllTextAsync());
					// Migrated settings stay in memory only, until SaveSettings runs.
					settings = new Models.Settings();
					settings.defaultProject = oldSettings.defaultProject;
					foreach (var uuid in oldSettings.service.Keys) {
						var project = new Models.Projects.ProjectEntry();
						project.uuid = uuid;
						project.name = oldSettings.service[uuid].name;
						project.configurationUrl = oldSettings.service[uuid].configurationUrl;
						project.submissionUrl = oldSettings.service[uuid].submissionUrl;
						project.username = oldSettings.service[uuid].username;
						project.apikey = oldSettings.service[uuid].apikey;
						settings.projects.Add(uuid, project);
					}
					// Project files that have no entry are added too. Each is keyed by its file
					// name without extension and described from the file itself.
					var oldProjects = await Storage.ListProjects();
					for (int i = 0; i < oldProjects.Count; i++) {
						var uuid = Path.GetFileNameWithoutExtension(oldProjects[i].Path);
						if (!settings.projects.ContainsKey(uuid)) {
							var p = await Storage.LoadProject(uuid);
							var entry = new Models.Projects.ProjectEntry() { uuid = uuid, name = p.name, description = p.description, configurationUrl = p.configurationUrl, submissionUrl = p.submissionUrl };
							settings.projects[uuid] = entry;
						}
					}
				// totally new installation
				} else return;
			} catch (Exception) {
				// Any read, parse or migration error resets to default settings instead of
				// propagating.
				settings = new Models.Settings();
			}
		}

		public static async Task SaveSettings() {
			try {
				var data = JsonConvert.SerializeObject(settings);
				// The exception is swallowed below, so short data leaves the existing file
				// untouched and the caller sees no error.
				if (data.Length < 16) throw new Exception("Encoded settings data is too short.  Not saving.");
				var file = await Storage.folder.CreateFileAsync("settings.json", CreationCollisionOption.OpenIfExists);
				await file.WriteAllTextAsync(data);
			} catch (Exception) { }
		}

		public static async Task AddToRecentTaxa(int taxonId, string projectUuid) {
			if (taxonId < 1) return;
			try {
				// Keeps the list most-recent-first with no duplicates, capped at 25: adding 9 to
				// [5, 9, 3] gives [9, 5, 3]. Ids below 1 are ignored. An unknown project uuid
				// throws inside the try, so nothing is changed or saved.
				settings.projects[projectUuid].recentTaxa.Remove(taxonId);
				settings.projects[projectUuid].recentTaxa.Insert(0, taxonId);
				if (settings.projects[projectUuid].recentTaxa.Count > 25) settings.projects[projectUuid].recentTaxa = settings.projects[projectUuid].recentTaxa.GetRange(0, 25);
				await SaveSettings();
			} catch (Exception) { }
		}
	}
}
