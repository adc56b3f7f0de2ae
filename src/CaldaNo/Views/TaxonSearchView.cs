/*
 * Lets the user search the project's taxa by common or scientific name and pick one for the
 * record. Each search button filters the project's taxon dictionary to species and subspecies
 * whose chosen name contains the typed text, ignoring case. It sorts the matches and replaces the
 * view model's Results, which the list is bound to. Choosing a row copies that taxon's key,
 * scientific name and common name into the record, then opens the voucher page with the same
 * project and record.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

using CaldaNo.Helpers;
using CaldaNo.ViewModels;
using CaldaNo.Models;
using CaldaNo.Models.Projects;

using Plugin.Media.Abstractions;

namespace CaldaNo.Views
{
    // https://stackoverflow.com/questions/36935910/xamarin-forms-search-bar-with-list

    public class TaxonSearchView : ContentPage
    {
        private Project project;
        private Record record;
        private Entry queryEntry;

        public TaxonSearchView(Project project, Record record)
        {
            On<iOS>().SetUseSafeArea(true);
            this.project = project;
            this.record = record;

            // Both click handlers cast BindingContext back to TaxonSearchViewModel, so it must
            // stay that type.
            BindingContext = new TaxonSearchViewModel();

            Title = "Search Taxa";

            queryEntry = new Entry();

            Button commonButton = new Button
            {
               Text = "Search by Common Name"
            };
            commonButton.Clicked += OnCommonClicked;

            Button latinButton = new Button
            {
               Text = "Search by Scientific Name"
            };
            latinButton.Clicked += OnLatinClicked;

            StackLayout header = new StackLayout
            {
               Padding = new Thickness(15, 15, 15, 15),
               Children = { queryEntry, commonButton, latinButton }
            };

            ListView listView = new ListView
            {
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    TextCell textCell = new TextCell();
                    // The scientific name is the main line of each row and the common name is the
                    // detail line.
                    textCell.SetBinding(TextCell.TextProperty, "taxon");
                    textCell.SetBinding(TextCell.DetailProperty, "name");
                    return textCell;
                }),
                Header = header,
                Footer = new Label()
            };

            Content = listView;

            listView.SetBinding(ListView.ItemsSourceProperty, "Results");
            // Clearing the selection on every tap lets the same row be chosen again. It also
            // raises ItemSelected with a null item, which the check below ignores.
            listView.ItemTapped += (sender, args) =>
            {
                ((ListView)sender).SelectedItem = null;
            };
            listView.ItemSelected += async (sender, args) =>
            {
                Taxon taxon = args.SelectedItem as Taxon;

                if (taxon == null)
                {
                    return;
                }

                // Finds the dictionary key by matching the selected value. Rows only come from
                // project.taxon values, so First finds a match.
                record.taxonId = project.taxon.First(t => t.Value == taxon).Key;
                record.taxon = project.taxon[record.taxonId].taxon;
                record.common = project.taxon[record.taxonId].name;

                await Navigation.PushAsync(new VoucherView(project, record));
            };
        }

        protected override async void OnAppearing()
        {
            // Focusing the entry on each appearance puts the cursor in the query box when the page
            // is first shown and when the user comes back from the voucher step.
            queryEntry.Focus();
        }

        protected async void OnCommonClicked(object sender, EventArgs args)
        {
            string query = queryEntry.Text;

            // A null or empty query leaves the previous results on screen.
            if (!String.IsNullOrEmpty(query))
            {
                // Keeps species and subspecies whose lower-cased common name contains the
                // lower-cased query, sorted by common name. For example, "oak" matches a species
                // named "Red Oak" but not a genus named "Oak".
                IEnumerable<Taxon> q = project.taxon.Select(i => i.Value).Where(t => (t.rank == "species" || t.rank == "subspecies") && t.name.ToLower().Contains(query.ToLower()));
                ((TaxonSearchViewModel)BindingContext).Results = new ObservableCollection<Taxon>(q.OrderBy(t => t.name));
            }
        }

        protected async void OnLatinClicked(object sender, EventArgs args)
        {
            string query = queryEntry.Text;

            if (!String.IsNullOrEmpty(query))
            {
                // Works the same way as the common-name search, but matches and sorts on the
                // scientific name.
                IEnumerable<Taxon> q = project.taxon.Select(i => i.Value).Where(t => (t.rank == "species" || t.rank == "subspecies") && t.taxon.ToLower().Contains(query.ToLower()));
                ((TaxonSearchViewModel)BindingContext).Results = new ObservableCollection<Taxon>(q.OrderBy(t => t.taxon));
            }
        }
    }
}
