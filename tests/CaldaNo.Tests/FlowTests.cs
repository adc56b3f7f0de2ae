/*
 * Drives whole user flows through PhoneSession. Each test starts the app on its own storage
 * folder, sends text commands (tap, type, gps, photo, scan and others) and checks the screen text
 * each command returns. It then reads the saved settings, project and record files, or what the
 * shared local server wrote under its data folder, directly from disk. Most tests first add a
 * project from that server with WithProject. The Photo file is also used by RuleTests.
 */
using System.IO;
using System.Linq;
using CaldaNo.Helpers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CaldaNo.Tests
{
    /// <summary>One test for each thing a user does, driven through the app's pages as App joins them.</summary>
    public class FlowTests
    {
        /// <summary>
        /// Photo lives in a new temporary folder, so each test run writes its own copy.
        /// </summary>
        internal static readonly string Photo = Path.Combine(Server.Temp("photo"), "photo.jpg");

        /// <summary>
        /// Writes the picture bytes before any test reads Photo; tests hand this path to the photo
        /// command before taking or choosing a picture.
        /// </summary>
        static FlowTests()
        {
            File.WriteAllBytes(Photo, System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC"));
        }

        /// <summary>From the main menu of the wildlife project to its voucher page, for a Carolina Chickadee in Knox County.</summary>
        internal static readonly string[] ToWildlifeVouchers = {
            "tap New Record", "gps 36.0 -83.9 300 10", "tap Continue", "tap Knox County",
            "tap Browse Taxa", "tap Birds", "tap Paridae", "tap Poecile", "tap Carolina" };

        /// <summary>
        /// Parses a saved .record file as JSON so a test can check its fields by name.
        /// </summary>
        internal static JObject Record(string path) => JObject.Parse(File.ReadAllText(path));

        [Fact]
        public void FirstStartShowsTheForcedProjectPage()
        {
            // With no project stored, the app opens on Add Project without a Cancel button and
            // marks its storage folder with .nomedia. Back leaves that page in place, so a project
            // has to be added first.
            var s = new PhoneSession();
            Assert.Equal("Add Project", s.Title);
            Assert.DoesNotContain("[Cancel]", s.LastScreen);
            Assert.True(File.Exists(Path.Combine(s.Storage, ".nomedia")));
            s.Do("back");
            Assert.Equal("Add Project", s.Title);
        }

        [Fact]
        public void AddingAProjectDownloadsItsConfigurationAndLogo()
        {
            var s = new PhoneSession();
            // The server has no file for the nowhere project and answers with 404. The app shows
            // the download error, stays on Add Project and saves no project.
            s.Do("type 3 " + s.Server.ProjectUrl("nowhere"), "tap Save Settings");
            Assert.Contains("Error downloading configuration", s.LastScreen);
            s.Do("tap Ok");
            Assert.Equal("Add Project", s.Title);
            Assert.Empty(Configuration.settings.projects);

            // After a good add, the new project's uuid becomes the default, and its configuration
            // and logo are stored as <uuid>.project and <uuid>.logo. The main menu then shows that
            // logo.
            s.WithProject("wildlife");
            Assert.Equal("County Wildlife Survey", s.Title);
            var uuid = Configuration.settings.defaultProject;
            Assert.True(File.Exists(Path.Combine(s.Storage, uuid + ".project")));
            Assert.True(File.Exists(Path.Combine(s.Storage, uuid + ".logo")));
            Assert.Contains("[image " + uuid + ".logo]", s.LastScreen);
            // settings.json keeps the API key under the project's uuid, not only in memory.
            var saved = JObject.Parse(File.ReadAllText(Path.Combine(s.Storage, "settings.json")));
            Assert.Equal("ranger-key-0001", (string)saved["projects"][uuid]["apikey"]);
        }

        [Fact]
        public void ScanningAQrCodeFillsTheFields()
        {
            var s = new PhoneSession();
            // Text that is not the expected JSON is refused with Invalid QR code.
            s.Do("tap Scan QR Code", "scan not a code");
            Assert.Contains("Invalid QR code.", s.LastScreen);
            // A JSON code with username, apikey and configuration_url fills entries 1 to 3 and
            // leaves the Add Project page open. Entry 2 shows ** instead of the key text k1.
            s.Do("tap OK", "tap Scan QR Code", "scan {\"username\":\"qr\",\"apikey\":\"k1\",\"configuration_url\":\"http://x/c\"}");
            Assert.Equal("Add Project", s.Title);
            Assert.Contains("(1) [entry] qr\n", s.LastScreen);
            Assert.Contains("(2) [entry] **\n", s.LastScreen);
            Assert.Contains("(3) [entry] http://x/c\n", s.LastScreen);
        }

        [Fact]
        public void ANewRecordGoesThroughEveryStepAndIsSaved()
        {
            var s = new PhoneSession().WithProject("wildlife");
            // Continue stays disabled until a fix arrives, and a fix of 40 m keeps the Location
            // page. A fix of 12.4 m passes, and the record later holds an accuracy of 12.
            s.Do("tap New Record", "tap Continue");
            Assert.Contains("(Continue is disabled)", s.LastScreen);
            s.Do("gps 36.0 -83.9 300 40", "tap Continue");
            Assert.Equal("Location", s.Title);
            s.Do("gps 36.0 -83.9 300 12.4", "tap Continue");
            Assert.Equal("County", s.Title);
            // At 36.0, -83.9 the county list offers Knox County together with its parents.
            Assert.Contains("row: Knox County | Tennessee, United States", s.LastScreen);
            // Skip(3) drops the three ToWildlifeVouchers commands already done by hand above, so
            // the list resumes at tap Knox County.
            s.Do(ToWildlifeVouchers.Skip(3).ToArray());
            // With the form still empty, the Continue after the voucher is refused because
            // Observer is required.
            s.Do("photo " + Photo, "tap Take Picture", "tap Continue", "tap Continue");
            Assert.Contains("Observer is a required field.", s.LastScreen);
            // Entries 1 to 5 fill the project's extra fields. After Wetland, Close.png and a
            // second pick, habitat holds Forest, and the toggle is saved as the string true.
            s.Do("tap Ok", "type 1 Jo", "type 2 3", "type 3 at the feeder", "toggle 4", "pick 5 Wetland", "tap Close.png", "pick 5 Forest", "tap Continue");
            Assert.Equal("Review", s.Title);
            s.Do("tap Save Record");
            Assert.Contains("You have 1 pending record(s)", s.LastScreen);

            // The saved record keeps the whole boundary path 1, 2, 4 with the leaf 4 as
            // boundary_id. It also holds the chosen taxon, the extra fields under extended_data,
            // and a voucher path that exists on disk.
            var r = Record(s.Records.Single());
            Assert.Equal(36.0, (double)r["latitude"]);
            Assert.Equal(12.0, (double)r["accuracy"]);
            Assert.Equal(new[] { 1, 2, 4 }, r["boundary"].ToObject<int[]>());
            Assert.Equal(4, (int)r["boundary_id"]);
            Assert.Equal(13, (int)r["taxon_id"]);
            Assert.Equal("Poecile carolinensis", (string)r["taxon"]);
            Assert.Equal("Jo", (string)r["extended_data"]["observer"]);
            Assert.Equal("true", (string)r["extended_data"]["breeding"]);
            Assert.Equal("Forest", (string)r["extended_data"]["habitat"]);
            Assert.True(File.Exists((string)r["vouchers"][0]["path"]));
        }

        [Fact]
        public void TheOtherWaysThroughANewRecord()
        {
            var s = new PhoneSession().WithProject("wildlife");
            // A fix at 10, 10 lies in no county's box, so boundary choice starts from the Country
            // list and goes down by tapping.
            s.Do("tap New Record", "gps 10 10 5 3", "tap Continue");
            Assert.Equal("Country", s.Title);
            // A common-name search for frog lists both frogs by scientific and common name.
            s.Do("tap United States", "tap Tennessee", "tap Blount", "tap Search Taxa", "type 1 frog", "tap Search by Common Name");
            Assert.Contains("row: Lithobates catesbeianus | American Bullfrog", s.LastScreen);
            Assert.Contains("row: Lithobates clamitans | Green Frog", s.LastScreen);
            // The scientific-name search ignores case here and gives two rows for Poecile
            // atricapillus.
            s.Do("type 1 ATRICAPILLUS", "tap Search by Scientific Name");
            Assert.Equal(2, s.LastScreen.Split('\n').Count(l => l.Contains("row: Poecile atricapillus")));
            // Browsing down to a species that has subspecies opens the Subspecies page, where No
            // Subspecies moves on to Voucher.
            s.Do("back", "tap Browse Taxa", "tap Birds", "tap Paridae", "tap Poecile", "tap Black-capped");
            Assert.Equal("Subspecies", s.Title);
            s.Do("tap No Subspecies");
            Assert.Equal("Voucher", s.Title);

            // In a second session roadkill is the default, and the legacy project is added from
            // Settings. New Record For... then starts a record for that project by name.
            s = new PhoneSession().WithProject("roadkill");
            s.Do("tap Settings", "tap Add New Project", "type 1 ranger", "type 2 ranger-key-0001", "type 3 " + s.Server.ProjectUrl("legacy"), "tap Save Settings", "back");
            // After Unknown ID and one Continue, the legacy project's Additional Information page
            // opens, and Review then lists Unknown ID.
            s.Do("tap New Record For...", "tap Deer Count", "gps 36.0 -83.9 300 10", "tap Continue", "tap Knox County", "tap Unknown ID", "tap Continue");
            Assert.Equal("Additional Information", s.Title);
            s.Do("tap Continue");
            Assert.Contains("Unknown ID", s.LastScreen);
            // Plain New Record uses the default project, roadkill. Roadkill goes from location
            // straight to Voucher and lets Continue pass with no voucher.
            s.Do("tap Save Record", "tap New Record", "gps 36.0 -83.9 300 10", "tap Continue");
            Assert.Equal("Voucher", s.Title);
            s.Do("tap Continue");
            Assert.Equal("Review", s.Title);
            s.Do("tap Save Record");
            var records = s.Records.Select(Record).ToList();
            // The legacy record is the only one with boundaries, and its second level is stored
            // with the 1000000 offset that ParseProject gives level 1 (see RuleTests). The
            // roadkill record carries the default project's uuid.
            var deer = records.Single(r => r["boundary"].Count() > 0);
            Assert.Equal(new[] { 1, 1000093 }, deer["boundary"].ToObject<int[]>());
            Assert.Equal("Unknown ID", (string)deer["common"]);
            Assert.Equal(Configuration.settings.defaultProject, (string)records.Single(r => r != deer)["project"]);
        }

        [Fact]
        public void AnAudioVoucherIsRecordedSavedAndPlayed()
        {
            var s = new PhoneSession().WithProject("wildlife");
            s.Do(ToWildlifeVouchers);
            // Record.png starts the microphone on temp.m4a and Stop.png ends the recording. Save
            // and Continue returns to the voucher page, which now has a Play button.
            s.Do("tap Record Audio", "tap Record.png");
            Assert.Contains("[microphone] recording to temp.m4a", s.LastScreen);
            s.Do("tap Stop.png", "tap Save and Continue");
            Assert.Contains("[Play.png]", s.LastScreen);
            // From the saved record's view, Play plays the stored voucher file by its saved name
            // and is disabled right after it starts. The voucher is saved with type 1.
            s.Do("tap Continue", "type 1 Al", "tap Continue", "tap Save Record", "tap Pending Records", "tap 1", "tap Play.png");
            var voucher = Record(s.Records.Single())["vouchers"][0];
            Assert.Equal(1, (int)voucher["type"]);
            Assert.Contains("[speaker] playing " + Path.GetFileName((string)voucher["path"]), s.LastScreen);
            Assert.Contains("[Play.png] (disabled)", s.LastScreen);
        }

        [Fact]
        public void PendingRecordsCanBeViewedEditedAndDeleted()
        {
            var s = new PhoneSession().WithProject("roadkill");
            // Roadkill needs no voucher, so a record can be saved straight after location. Tapping
            // 1 in the pending list opens that record in View Record.
            s.Do("tap New Record", "gps 36.0 -83.9 300 10", "tap Continue", "tap Continue", "tap Save Record", "tap Pending Records", "tap 1");
            Assert.Equal("View Record", s.Title);
            Assert.Contains("Latitude: 36", s.LastScreen);
            // Editing adds a picture from the gallery, and saving rewrites the same record file,
            // which then holds one voucher.
            s.Do("tap Edit Record", "photo " + Photo, "tap Choose Image", "tap Continue", "tap Save Record");
            Assert.Single(Record(s.Records.Single())["vouchers"]);
            // Delete asks for confirmation, and Ok removes the .record file.
            s.Do("tap Pending Records", "tap 1", "tap Delete Record", "tap Ok");
            Assert.Contains("You have no pending records.", s.LastScreen);
            Assert.Empty(s.Records);
        }

        [Fact]
        public void SyncSendsAcceptedRecordsAndKeepsRefusedOnes()
        {
            var s = new PhoneSession().WithProject("roadkill");
            // The legacy project is added with a key the server rejects, so its Deer Count record
            // fails on sync while the roadkill record is accepted.
            s.Do("tap Settings", "tap Add New Project", "type 1 ranger", "type 2 wrong-key", "type 3 " + s.Server.ProjectUrl("legacy"), "tap Save Settings", "back");
            s.Do("tap New Record For...", "tap Deer Count", "gps 36.0 -83.9 300 10", "tap Continue", "tap Knox County", "tap Unknown ID", "tap Continue", "tap Continue", "tap Save Record");
            // Records are sent in the order of their uuids, whose first part is the second they were made in.
            System.Threading.Thread.Sleep(1100);
            s.Do("tap New Record", "gps 36.0 -83.9 300 10", "tap Continue", "tap Continue", "tap Save Record");
            // The newest uuid sorts last, so Max picks the roadkill record; stored is where the
            // server will write that record.
            var good = Path.GetFileNameWithoutExtension(s.Records.Max());
            var stored = Path.Combine(s.Server.DataPath, "records", "roadkill", good, "record.json");

            // The refused legacy record is sent first and the server's message is shown. No stops
            // the sync there, so both records stay on the phone and nothing reaches the server.
            s.Do("tap Pending Records", "tap Sync Records");
            Assert.Contains("Unknown user or API key.", s.LastScreen);
            s.Do("tap No");
            Assert.Contains("One or more records failed to sync.", s.LastScreen);
            Assert.Equal(2, s.Records.Length);
            Assert.False(File.Exists(stored));

            // This time Yes carries on past the refusal. The roadkill record is sent and deleted
            // on the phone, and the refused record is kept.
            s.Do("tap Main Menu", "tap Pending Records", "tap Sync Records", "tap Yes");
            Assert.Single(s.Records);
            Assert.Equal(good, (string)JObject.Parse(File.ReadAllText(stored))["uuid"]);
        }

        [Fact]
        public void SettingsEditAddAndDeleteProjects()
        {
            var s = new PhoneSession().WithProject("wildlife");
            var wildlife = Configuration.settings.defaultProject;
            // Adding roadkill from Settings lists it beside the wildlife project, which stays the
            // default.
            s.Do("tap Settings", "tap Add New Project", "type 1 ranger", "type 2 ranger-key-0001", "type 3 " + s.Server.ProjectUrl("roadkill"), "tap Save Settings");
            Assert.Contains("row: Roadkill Watch", s.LastScreen);
            // The default project's page offers no Delete This Project. Saving a new key there
            // changes only that project's apikey and keeps it the default.
            s.Do("tap County Wildlife Survey");
            Assert.DoesNotContain("Delete This Project", s.LastScreen);
            s.Do("type 2 new-key", "tap Save Settings");
            Assert.Equal("new-key", Configuration.settings.projects[wildlife].apikey);
            Assert.Equal(wildlife, Configuration.settings.defaultProject);
            var roadkill = Configuration.settings.projects.Keys.Single(k => k != wildlife);
            // Deleting the other project after Yes drops it from the list and removes its .project
            // file.
            s.Do("tap Roadkill Watch", "tap Delete This Project", "tap Yes");
            Assert.DoesNotContain("Roadkill Watch", s.LastScreen);
            Assert.False(File.Exists(Path.Combine(s.Storage, roadkill + ".project")));
        }

        [Fact]
        public void UpdateLoginSetsTheAccount()
        {
            var s = new PhoneSession().WithProject("wildlife");
            // The default project's stored configuration is removed first, to show that a login
            // fetches it again.
            File.Delete(Path.Combine(s.Storage, Configuration.settings.defaultProject + ".project"));
            // A wrong password shows the server's login error. The right password returns to
            // Settings and copies the account's API key and email into the settings.
            s.Do("tap Settings", "tap Update Login", "type 1 ranger", "type 2 nope", "tap Login");
            Assert.Contains("The username or password is incorrect.", s.LastScreen);
            s.Do("tap Ok", "type 2 fieldwork", "tap Login");
            Assert.Equal("Settings", s.Title);
            Assert.Equal("ranger-key-0001", Configuration.settings.apikey);
            Assert.Equal("ranger@example.org", Configuration.settings.email);
            Assert.True(File.Exists(Path.Combine(s.Storage, Configuration.settings.defaultProject + ".project")));
        }

        [Fact]
        public void OlderFormatsOpenAsTodays()
        {
            // Builds storage in the older MobileMapper layout: a service-<uuid>.json configuration
            // and a config.json naming the default service. It adds one record with numbered
            // boundary keys and a voucher name, plus that voucher's .jpg file.
            var storage = Server.Temp("old");
            var folder = Directory.CreateDirectory(Path.Combine(storage, "MobileMapper")).FullName;
            const string project = "11111111-2222-3333-4444-555555555555", record = "5f000000-aaaa-bbbb-cccc-000000000001";
            File.Copy(Server.SampleProject("legacy"), Path.Combine(folder, "service-" + project + ".json"));
            File.WriteAllText(Path.Combine(folder, "config.json"), "{\"default_service\":\"" + project + "\",\"service\":{\"" + project + "\":{\"name\":\"Deer\",\"configurl\":\"http://x/c\",\"username\":\"ranger\",\"apikey\":\"k\"}}}");
            File.WriteAllText(Path.Combine(folder, record + ".record"), "{\"service\":\"" + project + "\",\"uuid\":\"" + record + "\",\"time\":\"2019-05-01 08:00:00\",\"taxon_id\":30,\"boundary0\":\"1\",\"boundary1\":\"93\",\"sex\":\"Female\",\"voucher\":\"v\",\"extension\":\"jpg\"}");
            File.Copy(Photo, Path.Combine(folder, record + ".jpg"));

            // Starting on that folder opens the Deer project as the default, with its user. The
            // old record shows the deer's common name, the state and county for boundaries 1 and
            // 93, its Sex field and a picture thumbnail.
            var s = new PhoneSession(storage);
            Assert.Equal("Deer", s.Title);
            Assert.Equal("ranger", Configuration.settings.projects[project].username);
            s.Do("tap Pending Records", "tap 1");
            Assert.Contains("White-tailed Deer", s.LastScreen);
            Assert.Contains("state: Tennessee", s.LastScreen);
            Assert.Contains("county: Knox County", s.LastScreen);
            Assert.Contains("Sex: Female", s.LastScreen);
            Assert.Contains("-thumb.jpg]", s.LastScreen);
        }

        [Fact]
        public void ResumeReloadsSettings()
        {
            var s = new PhoneSession().WithProject("wildlife");
            var file = Path.Combine(s.Storage, "settings.json");
            // Renames the project in settings.json on disk while the app runs. After sleep and
            // resume, Settings shows the new name, so resume reads the file again.
            File.WriteAllText(file, File.ReadAllText(file).Replace("County Wildlife Survey", "Renamed Survey"));
            s.Do("sleep", "resume", "tap Settings");
            Assert.Contains("row: Renamed Survey", s.LastScreen);
        }
    }
}
