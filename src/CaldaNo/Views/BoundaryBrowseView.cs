/*
 * Shows one level of a project's boundary tree so the user can place a record. The constructor
 * lists either the top-level boundaries or the children of the record's current boundary. A
 * selection writes that boundary onto the same record object and, when it has children, pushes
 * another instance of this page one level deeper. At a leaf it pushes VoucherView when the project
 * has no groups, otherwise TaxonView.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CaldaNo.Models;
using CaldaNo.Models.Projects;
using CaldaNo.Helpers;

namespace CaldaNo.Views
{
	public class BoundaryBrowseView : ContentPage
	{
		private int level { get; set; }

		public BoundaryBrowseView (Project project, Record record, int level)
		{
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            this.level = level;

            // A boundaryId of 0 means nothing is chosen yet, so the top level is listed.
            var boundaryIds = record.boundaryId == 0 ? project.GetTopLevelBoundaries() : project.boundary[record.boundaryId].children;

            var boundaryList = new ObservableCollection<Boundary>();
            foreach (var b in boundaryIds)
            {
                boundaryList.Add(project.boundary[b]);
            }
            // An empty level leaves nothing to pick or to take a title from.
            if(boundaryList.Count < 1) { throw new Exception("Could not generate list"); }

            // The page title is the first boundary's type with its first letter capitalised, e.g.
            // "district" becomes "District".
            var first = boundaryList[0].type;
            Title = char.ToUpper(first[0]) + first.Substring(1);



			var listView = new ListView {
                HasUnevenRows = true,
				ItemsSource = boundaryList,
                ItemTemplate = new DataTemplate (() => {
				    Label labelName = new Label {
                        FontAttributes = FontAttributes.Bold,
					};
					labelName.SetBinding(Label.TextProperty, "name");
                    Label labelType = new Label {
					};
					labelType.SetBinding(Label.TextProperty, "type");

					return new ViewCell { View = new StackLayout {
						Padding = new Thickness (15, 5, 15, 5),
						Spacing = 1,
						Children = { labelName, labelType }
					}
					};
				})
			};
            Content = listView;

            listView.ItemTapped += (sender, args) =>
            {
                ((ListView)sender).SelectedItem = null;
            };

            listView.ItemSelected += async (sender, args) =>
            {
                Boundary b = args.SelectedItem as Boundary;

                if (b == null)
                {
                    return;
                }

                // The boundary is stored both as the current one and at this page's level, so the
                // next page starts from its children.
                record.boundaryId = b.id;
                record.SetBoundary(level, b.id);
                //Is there another level? If so push, else create screen
                if(project.boundary[record.boundaryId].children.Count > 0)
                {
                    await Navigation.PushAsync(new BoundaryBrowseView(project, record, level + 1));
                }
                else
                {
                    if(project.group == null || project.group.Count == 0)
                    {
                        await Navigation.PushAsync(new VoucherView(project, record));
                    }
                    else
                    {
                        await Navigation.PushAsync(new TaxonView(project, record));
                    }
                    
                }
            };
        }
	}
}
