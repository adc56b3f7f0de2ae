/*
 * Shows one level of a project's taxon tree as a list and lets the user pick a taxon for a record.
 * Picking a taxon pushes another instance of this page for its children, and a taxon with no
 * children leads to VoucherView. The starting level comes from the record's group when no taxon is
 * chosen yet, and otherwise from the chosen taxon. Each pick writes taxonId, taxon and common into
 * the shared record. A "No ..." header button skips straight to VoucherView when the project's
 * required rank allows it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

using CaldaNo.Models.Projects;
using CaldaNo.Helpers;

namespace CaldaNo.Views
{
	public class TaxonBrowseView : ContentPage
	{

		public TaxonBrowseView(Project project, Models.Record record)
		{
			On<iOS>().SetUseSafeArea(true);
			
			// A taxonId of 0 means no taxon has been chosen, so the list starts from the group's
			// children.
			List<int> children = record.taxonId == 0 ? project.group[record.groupId].children : project.taxon[record.taxonId].children;
			ObservableCollection<Taxon> taxaList = new ObservableCollection<Taxon>();

			foreach (int taxonid in children)
			{
				taxaList.Add(project.taxon[taxonid]);
			}

			// An empty level throws here, because the title is taken from the first taxon's rank.
			if (taxaList.Count < 1)
				throw new Exception("Could not generate list");

			string rank = taxaList[0].rank;

			// The first taxon's rank, capitalised, becomes the title; for example, "genus" becomes
			// "Genus".
			Title = char.ToUpper(rank[0]) + rank.Substring(1);
			
			ListView lv = new ListView
			{
				HasUnevenRows = true,

				ItemsSource = taxaList,

				ItemTemplate = new DataTemplate(() =>
				{
					Label lblName = new Label
					{
						FontAttributes = FontAttributes.Bold
					};
					lblName.SetBinding(Label.TextProperty, "name");
					Label latinLabel = new Label
					{
						FontAttributes = FontAttributes.Italic
					};
					latinLabel.SetBinding(Label.TextProperty, "taxon");

					ViewCell vc = new ViewCell
					{
						View = new StackLayout
						{
							Padding = new Thickness(15, 5, 15, 5),
							Spacing = 1,
							Children =
							{
								latinLabel,
								lblName
							}
						}
					};

					return vc;
				})
			};

			Content = lv;

			// Clearing the selection after a tap lets the same row be tapped again. ItemSelected
			// then fires with null, which the handler ignores.
			lv.ItemTapped += (object sender, ItemTappedEventArgs args) => {
                ((ListView)sender).SelectedItem = null;
            };

			lv.ItemSelected += async (object sender, SelectedItemChangedEventArgs args) =>
			{
				Taxon taxon = args.SelectedItem as Taxon;

				if (taxon == null)
					return;

				// The key is found by searching project.taxon for the selected Taxon object.
				record.taxonId = project.taxon.First(t => t.Value == taxon).Key;
				record.taxon = project.taxon[record.taxonId].taxon;
				record.common = project.taxon[record.taxonId].name;

				if (project.taxon[record.taxonId].children.Count > 0)
				{
					await Navigation.PushAsync(new TaxonBrowseView(project, record));
				}
				else
				{
					await Navigation.PushAsync(new VoucherView(project, record));
				}
			};

			// The skip button appears when the project requires no rank or the record has already
			// reached it. Its text is, for example, "No Genus".
			if (String.IsNullOrEmpty(project.requireId) || record.requiredIDFound)
			{
                var button = new Button
				{
					Text = "No " + Title,
				};
				
				button.Clicked += async (object sender, EventArgs args) =>
				{
					await Navigation.PushAsync(new VoucherView(project, record));
				};

				lv.Header = new StackLayout
				{
					Padding = new Thickness(15, 15, 15, 15),
					Children =
					{
						button
					}
				};
			}

			// This check runs after the header is built, so reaching the required rank on this
			// level enables the skip button only on deeper levels. The rank comparison ignores
			// case.
			if (!String.IsNullOrEmpty(project.requireId) && taxaList[0].rank.ToLower() == project.requireId.ToLower()) {
				record.requiredIDFound = true;
			}
		}
	}
}
