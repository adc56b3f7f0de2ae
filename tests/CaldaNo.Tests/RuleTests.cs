/*
 * Checks single rules of the app's helpers, models, view models and views by calling them
 * directly. It uses PhoneSession only where a stored project, the UI thread or the server is
 * needed. The cases cover project parsing and defaults, boundary padding and tree walks, and uuid
 * timestamps. They also cover the recent-taxa list, location accuracy, taxon-browse buttons,
 * boundary lookup by position, what sync sends per project, and which records loading keeps.
 */
using System;
using System.IO;
using System.Linq;
using CaldaNo.Helpers;
using CaldaNo.Models;
using CaldaNo.Models.Projects;
using CaldaNo.ViewModels;
using CaldaNo.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using Record = CaldaNo.Models.Record;

namespace CaldaNo.Tests
{
    /// <summary>The rules and error paths the flows in FlowTests rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void ParseProjectConvertsTheOlderListOfLevels()
        {
            // The older list form holds one object per level, and each id becomes level * 1000000
            // + id. So 7 on level 1 becomes 1000007 and 9 on level 2 becomes 2000009. Parents are
            // mapped the same way, and realId keeps the 9.
            var p = Storage.ParseProject("{\"name\":\"Old\",\"boundary\":[{\"1\":{\"parent\":0,\"name\":\"A\"}},{\"7\":{\"parent\":1,\"name\":\"B\"}},{\"9\":{\"parent\":7,\"name\":\"C\"}}]}");
            Assert.Equal("Old", p.name);
            Assert.Equal(new[] { 1, 1000007, 2000009 }, p.boundary.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 0, 1, 1000007 }, p.boundary.Values.OrderBy(b => b.id).Select(b => b.parent));
            Assert.Equal(9, p.boundary[2000009].realId);
            Assert.Equal(2000009, p.boundary[2000009].id);

            // The roadkill sample sets requireVoucher to false. A configuration without these keys
            // requires a voucher and an accuracy of 100.
            var current = Storage.ParseProject(File.ReadAllText(Server.SampleProject("roadkill")));
            Assert.False(current.requireVoucher);
            Assert.True(Storage.ParseProject("{\"name\":\"Defaults\"}").requireVoucher);
            Assert.Equal(100, Storage.ParseProject("{\"name\":\"Defaults\"}").requireAccuracy);
        }

        [Fact]
        public void SetBoundaryPadsTheLevelsWithZeros()
        {
            // Setting level 2 of an empty path pads levels 0 and 1 with zero, and a later lower
            // level is written in place. A negative level is refused with false.
            var record = new Record("p");
            Assert.True(record.SetBoundary(2, 7));
            Assert.Equal(new[] { 0, 0, 7 }, record.boundary);
            Assert.True(record.SetBoundary(0, 3));
            Assert.Equal(new[] { 3, 0, 7 }, record.boundary);
            Assert.False(record.SetBoundary(-1, 1));
        }

        [Fact]
        public void UuidsStartWithTheTimestamp()
        {
            // The first 8 hex digits are the Unix time in seconds, so they fall between the
            // readings taken before and after. Two calls in the same second still give different
            // uuids.
            var before = Util.UnixTimestamp();
            var uuid = Util.GenerateUuid();
            var stamp = Convert.ToInt64(uuid.Substring(0, 8), 16);
            Assert.InRange(stamp, before, Util.UnixTimestamp());
            Assert.NotEqual(uuid, Util.GenerateUuid());
        }

        [Fact]
        public void RecentTaxaKeepTheNewest25WithoutDuplicates()
        {
            // Adding 1 to 30 keeps 30 down to 6, newest first. Adding 10 again moves it to the
            // front without a copy, and 0 is not added. An unknown project is ignored without
            // error, and 5 has been pushed out.
            Configuration.settings = new Settings();
            Configuration.settings.projects["p"] = new ProjectEntry();
            for (var id = 1; id <= 30; id++) Configuration.AddToRecentTaxa(id, "p").Wait();
            Configuration.AddToRecentTaxa(10, "p").Wait();
            Configuration.AddToRecentTaxa(0, "p").Wait();
            Configuration.AddToRecentTaxa(3, "unknown").Wait();
            var recent = Configuration.settings.projects["p"].recentTaxa;
            Assert.Equal(25, recent.Count);
            Assert.Equal(new[] { 10, 30, 29 }, recent.Take(3));
            Assert.Equal(recent.Count, recent.Distinct().Count());
            Assert.DoesNotContain(5, recent);
        }

        [Fact]
        public void BoundaryLevelAndParentsWalkUpTheTree()
        {
            var project = new Project { boundary = new System.Collections.Generic.Dictionary<int, Boundary> {
                [1] = new Boundary { id = 1, name = "United States" },
                [2] = new Boundary { id = 2, parent = 1, name = "Tennessee" },
                [4] = new Boundary { id = 4, parent = 2, name = "Knox County" } } };
            // Each boundary needs its project set before level and parentsString can follow parent
            // ids up the tree. Knox County sits two levels below the root and lists its parents
            // nearest first.
            foreach (var b in project.boundary.Values) b.project = project;
            Assert.Equal(2, project.boundary[4].level);
            Assert.Equal("Tennessee, United States", project.boundary[4].parentsString);
            Assert.Equal(0, project.boundary[1].level);
            Assert.Equal("", project.boundary[1].parentsString);
            // Only boundaries with no parent count as top level.
            Assert.Equal(new[] { 1 }, project.GetTopLevelBoundaries());
        }

        [Fact]
        public void LocationNeedsAFixWithinTheProjectsAccuracy()
        {
            var record = new Record("p");
            // With no fix the check fails. At a limit of 25, an accuracy of 25 passes and 26
            // fails, so the limit is inclusive.
            var vm = new LocationViewModel(new Project { requireAccuracy = 25 }, record);
            Assert.False(vm.accurateEnough);
            vm.accuracy = 25;
            Assert.True(vm.accurateEnough);
            vm.accuracy = 26;
            Assert.False(vm.accurateEnough);

            // A limit of 0 falls back to 100, and the view model reads the accuracy from the
            // record it was given.
            vm = new LocationViewModel(new Project { requireAccuracy = 0 }, record);
            record.accuracy = 100;
            Assert.True(vm.accurateEnough);
            record.accuracy = 101;
            Assert.False(vm.accurateEnough);
        }

        [Fact]
        public void TaxonBrowsingOffersNoRankOnlyBelowTheRequiredOne()
        {
            var s = new PhoneSession().WithProject("wildlife");
            var project = Storage.LoadProject(Configuration.settings.defaultProject).Result;
            var record = new Record(project.uuid) { groupId = 1 };
            string NoButton(TaxonBrowseView page) =>
                ((((ListView)page.Content).Header as StackLayout)?.Children.Single() as Button)?.Text;
            // The pages are built on the phone's UI thread. NoButton reads the single button in
            // the list header, or gives null when there is none.
            s.Phone.Ui.Invoke(() =>
            {
                // For group 1 of the wildlife project, a new record and taxon 11 get no skip
                // button, and taxon 11 already meets the required ID. Taxon 12 offers No
                // Subspecies, and with requireId cleared the group's top offers No Family.
                Assert.Null(NoButton(new TaxonBrowseView(project, record)));
                record.taxonId = 11;
                Assert.Null(NoButton(new TaxonBrowseView(project, record)));
                Assert.True(record.requiredIDFound);
                record.taxonId = 12;
                Assert.Equal("No Subspecies", NoButton(new TaxonBrowseView(project, record)));

                project.requireId = null;
                Assert.Equal("No Family", NoButton(new TaxonBrowseView(project, new Record(project.uuid) { groupId = 1 })));
            });
        }

        [Fact]
        public void BoundaryViewListsTheLeafAreasWhoseBoxHoldsThePosition()
        {
            var s = new PhoneSession().WithProject("wildlife");
            // At 35.8, -84.0 the boxes of both counties hold the position, so both leaves are
            // listed and their state is not. Back returns to Location, and at 35.2, -88.0 no leaf
            // box matches, so the Country list opens instead.
            s.Do("tap New Record", "gps 35.8 -84.0 300 10", "tap Continue");
            Assert.Equal("County", s.Title);
            Assert.Contains("(1) row: Blount County", s.LastScreen);
            Assert.Contains("(2) row: Knox County", s.LastScreen);
            Assert.DoesNotContain("Tennessee |", s.LastScreen);
            s.Do("back", "gps 35.2 -88.0 300 10", "tap Continue");
            Assert.Equal("Country", s.Title);
        }

        [Fact]
        public void SyncSendsEachProjectsFieldsBoundariesAndVouchers()
        {
            var s = new PhoneSession().WithProject("wildlife");
            var wildlife = Configuration.settings.defaultProject;
            s.Do("tap Settings", "tap Add New Project", "type 1 ranger", "type 2 fieldwork", "type 3 " + s.Server.ProjectUrl("legacy"), "tap Save Settings", "back");
            var legacy = Configuration.settings.projects.Keys.Single(k => k != wildlife);

            // Saved builds a record through the models with two photo vouchers, each copied from
            // Photo into its own folder, and stores it without going through the pages.
            Record Saved(string project, params int[] boundaries)
            {
                var r = new Record(project) { groupId = 1, taxonId = 13, taxon = "Poecile carolinensis", boundaryId = boundaries.LastOrDefault() };
                for (var i = 0; i < boundaries.Length; i++) r.SetBoundary(i, boundaries[i]);
                r["observer"] = "Al";
                for (var i = 0; i < 2; i++)
                {
                    var photo = Path.Combine(Server.Temp("voucher"), "p.jpg");
                    File.Copy(FlowTests.Photo, photo);
                    r.vouchers.Add(new Voucher(r, photo, Voucher.Type.Photo));
                }
                Storage.SaveRecord(r).Wait();
                return r;
            }
            // The wildlife record has three levels and an observer. The legacy record has two
            // levels, the second carrying the 1000000 offset.
            var multiple = Saved(wildlife, 1, 2, 4);
            var single = Saved(legacy, 1, 1000093);

            s.Do("tap Pending Records", "tap Sync Records");
            Assert.Contains("Sync Complete!", s.LastScreen);
            // Sent reads what the server stored for a record under its project id and uuid.
            JObject Sent(string project, Record r) => JObject.Parse(File.ReadAllText(Path.Combine(s.Server.DataPath, "records", project, r.uuid, "record.json")));
            var w = Sent("wildlife", multiple);
            // Wildlife sends its observer field, no count, boundaries as values other than the
            // local ids 1, 2, 4, and numbered voucher0 and voucher1. Legacy sends boundary1 as the
            // real id 93, no observer, and one unnumbered voucher, so each project's configuration
            // shapes what is sent.
            Assert.Equal("Al", (string)w["observer"]);
            Assert.Null(w["count"]);
            Assert.Equal(new[] { "840", "47", "47093" }, new[] { "boundary0", "boundary1", "boundary2" }.Select(k => (string)w[k]));
            Assert.NotNull(w["voucher0"]);
            Assert.NotNull(w["voucher1"]);
            var l = Sent("legacy", single);
            Assert.Equal("93", (string)l["boundary1"]);
            Assert.Null(l["observer"]);
            Assert.NotNull(l["voucher"]);
            Assert.Null(l["voucher1"]);
            // After a complete sync no record files are left on the phone.
            Assert.Empty(s.Records);
        }

        [Fact]
        public void LoadRecordsDropsRecordsOfUnknownProjects()
        {
            var s = new PhoneSession().WithProject("wildlife");
            // known belongs to the stored default project, ghost to a project with no .project
            // file, and orphan to one with a .project file.
            var known = new Record(Configuration.settings.defaultProject);
            var ghost = new Record("ghost");
            var orphan = new Record("orphan");
            File.WriteAllText(Path.Combine(s.Storage, "orphan.project"), "{}");
            foreach (var r in new[] { known, ghost, orphan }) Storage.SaveRecord(r).Wait();

            // Loading returns only known. It deletes ghost's file but leaves orphan's file on
            // disk.
            Assert.Equal(new[] { known.uuid }, Storage.LoadRecords().Result.Select(r => r.uuid));
            Assert.False(File.Exists(Path.Combine(s.Storage, ghost.uuid + ".record")));
            Assert.True(File.Exists(Path.Combine(s.Storage, orphan.uuid + ".record")));
        }
    }
}
