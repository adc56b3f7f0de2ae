/*
 * Shows the leaf boundaries of the current project whose bounding boxes contain the record's
 * coordinates, and stores the one the user picks on the record. OnAppearing filters and sorts the
 * project's boundary table each time the page appears, and the constructor's selection handler
 * writes the choice and all its ancestors into the record. If no boundary matches, the page hands
 * over to BoundaryBrowseView and removes itself. After a selection it moves on to TaxonView, or to
 * VoucherView when the project has no species group.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

using CaldaNo.Models;
using CaldaNo.Models.Projects;

namespace CaldaNo.Views {
    public class BoundaryView : ContentPage {
        private Project project { get; set; }
        private Record record { get; set; }

        public BoundaryView(Project project, Record record) {
            On<iOS>().SetUseSafeArea(true);

            this.project = project;
            this.record = record;
            Title = "Boundary";

            ListView lv = new ListView() {
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() => {
                    Label lblName = new Label() {
                        FontAttributes = FontAttributes.Bold
                    };
                    lblName.SetBinding(Label.TextProperty, "name");

                    Label lblParents = new Label();
                    lblParents.SetBinding(Label.TextProperty, "parentsString");

                    return new ViewCell() {
                        View = new StackLayout() {
                            Padding = new Thickness(15, 5, 15, 5),
                            Spacing = 1,
                            Children = {
                                lblName,
                                lblParents
                            }
                        }
                    };
                }),
                Footer = new StackLayout()
            };

            Content = lv;

            // Clearing the selection lets the same row be picked again after navigating back. It
            // also raises ItemSelected with a null item, which the null check in that handler
            // ignores.
            lv.ItemTapped += (object sender, ItemTappedEventArgs args) => {
                ((ListView)sender).SelectedItem = null;
            };

            lv.ItemSelected += async (object sender, SelectedItemChangedEventArgs args) => {
                Boundary boundary = args.SelectedItem as Boundary;

                if (boundary == null) { return; }

                record.boundaryId = boundary.id;

                Boundary b = boundary;

                // The record gets one SetBoundary call per level, starting with the chosen
                // boundary and then each parent found by id in project.boundary. A parent id of 0
                // ends the walk at a top-level boundary.
                record.SetBoundary(b.level, b.id);

                while (b.parent != 0) {
                    b = project.boundary[b.parent];
                    record.SetBoundary(b.level, b.id);
                }

                // If species group is not defined, skip to voucher view.
                if (project.group == null || project.group.Count == 0) {
                    await Navigation.PushAsync(new VoucherView(project, record));
                } else {
                    await Navigation.PushAsync(new TaxonView(project, record));
                }
            };
        }

        protected override async void OnAppearing() {
            // Keeps only boundaries with no children whose four bounds hold the point. The
            // comparisons treat index 0 as the maximum latitude, 2 as the minimum latitude, 1 as
            // the minimum longitude and 3 as the maximum longitude. For example, bounds [10, 20,
            // 5, 30] admit latitude 7 and longitude 25.
            ObservableCollection<Boundary> boundaries = new ObservableCollection<Boundary>(
                                from i in project.boundary
                                where
                                    i.Value.bounds != null &&
                                    i.Value.bounds.Count == 4 &&
                                    i.Value.children.Count == 0 &&
                                    record.latitude <= i.Value.bounds[0] &&
                                    record.latitude >= i.Value.bounds[2] &&
                                    record.longitude >= i.Value.bounds[1] &&
                                    record.longitude <= i.Value.bounds[3]
                                select i.Value into b
                                orderby b.name
                                select b);

            // With no match, browsing starts from 0, and this page is removed so that going back
            // skips it.
            if (boundaries.Count == 0) {
                await Navigation.PushAsync(new BoundaryBrowseView(project, record, 0));
                Navigation.RemovePage(this);
            } else {
                // The title is the first result's type with an upper-cased first letter, so
                // "county" becomes "County".
                string type = boundaries[0].type;
                Title = char.ToUpper(type[0]) + type.Substring(1);

                ((ListView)Content).ItemsSource = boundaries;
            }
        }
    }
}
