/*
 * Starting page for setting a record's taxon. It offers buttons to browse taxa, search taxa, or
 * mark the ID as unknown. Below the buttons it lists the record's current taxon first, then the
 * project's recent taxa from the saved settings. Picking a listed taxon, like picking one on the
 * search page, writes its key and names into the record and opens the voucher page.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

using CaldaNo.Helpers;
using CaldaNo.Models;
using CaldaNo.Models.Projects;


namespace CaldaNo.Views
{
	public class TaxonView : ContentPage
	{
		private Project project { get; set; }
		private Record record { get; set; }

		public TaxonView(Project project, Record record)
		{
			On<iOS>().SetUseSafeArea(true);

			this.project = project;
			this.record = record;

			Title = "Taxon";

			Button browseButton = new Button
			{
				Text = "Browse Taxa"
			};
			browseButton.Clicked += OnBrowseTaxaClicked;

			Button searchButton = new Button
			{
				Text = "Search Taxa"
			};
			searchButton.Clicked += OnSearchTaxaClicked;

			Button unknownButton = new Button
			{
				Text = "Unknown ID"
			};
			unknownButton.Clicked += OnUnknownIDClicked;

			// A non-empty requireId hides the unknown option, so the user must pick a real taxon.
			if(!String.IsNullOrEmpty(project.requireId))
			{
				unknownButton.IsVisible = false;
			}

			ObservableCollection<Taxon> recent = new ObservableCollection<Taxon>();

			// A taxonId of 0 is what the unknown option stores, so only a positive id adds a
			// current taxon. The indexer throws if that id is missing from project.taxon.
			if (record.taxonId > 0)
			{
				recent.Add(project.taxon[record.taxonId]);
			}

			// Skips the current taxon to avoid listing it twice, and skips ids no longer in the
			// project. For example, current id 12 with recent [12, 7, 99], where 99 is gone, lists
			// taxa 12 then 7.
			foreach(int taxonId in Configuration.settings.projects[project.uuid].recentTaxa)
			{
			    if (taxonId != record.taxonId && project.taxon.ContainsKey(taxonId))
			    {
			        recent.Add(project.taxon[taxonId]);
			    }
			}

			ListView listView = new ListView
			{
				ItemsSource = recent,
				HasUnevenRows = true,
				ItemTemplate = new DataTemplate(() =>
				{
					Label nameLabel = new Label { FontAttributes = FontAttributes.Bold };
			        nameLabel.SetBinding(Label.TextProperty, "name");
			        Label sciLabel = new Label { FontAttributes = FontAttributes.Italic };
			        sciLabel.SetBinding(Label.TextProperty, "taxon");

			        // Each row shows the italic scientific name above the bold common name.
			        ViewCell cell = new ViewCell
			        {
			            View = new StackLayout
			            {
							Padding = new Thickness(15, 5, 15, 5),
			                Spacing = 1,
			                Children =
			                {
			                    sciLabel,
			                    nameLabel
			                }
			            }
			        };
			        return cell;
				}),
				Header = new StackLayout
				{
					Padding = new Thickness(15, 15, 15, 15),
					Children = { browseButton, searchButton, unknownButton }
				},
				Footer = new StackLayout()
			};

			Content = listView;

			// Clearing the selection lets the same row be chosen again. The resulting null
			// selection is ignored below.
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

				// Finds the key by matching the selected value, which always comes from
				// project.taxon.
				record.taxonId = project.taxon.First(t => t.Value == taxon).Key;
				record.taxon = project.taxon[record.taxonId].taxon;
				record.common = project.taxon[record.taxonId].name;

				await Navigation.PushAsync(new VoucherView(project, record));
			};
		}

		protected void OnBrowseTaxaClicked(object sender, EventArgs args)
		{
			// The browse and search pages receive the same project and record objects.
			Navigation.PushAsync(new GroupView(project, record));
		}

		protected void OnSearchTaxaClicked(object sender, EventArgs args)
		{
			Navigation.PushAsync(new TaxonSearchView(project, record));
		}

		protected void OnUnknownIDClicked (object sender, EventArgs args)
		{
			// An id of 0 with an empty scientific name marks the record as unidentified. The
			// constructor reads that as having no current taxon.
			record.common = "Unknown ID";
			record.taxonId = 0;
			record.taxon = string.Empty;

			// The push is not awaited, so a second tap before the page appears can push the
			// voucher page twice.
			Navigation.PushAsync(new VoucherView(project, record));
		}
    }
}
