/*
 * Lists the project's taxon groups, bound from a GroupViewModel, with each row showing a group's
 * name. Choosing a group writes its name and key into the record, clears any earlier taxon choice,
 * and opens TaxonBrowseView for the same project and record.
 */
using System;

using Xamarin.Forms;
using CaldaNo.Helpers;
using CaldaNo.Models;
using CaldaNo.Models.Projects;
using CaldaNo.ViewModels;
using System.Linq;

namespace CaldaNo.Views
{
    public class GroupView : ContentPage
    {
        Project project;
        Record record;

        public GroupView(Project project, Record record)
        {
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            this.project    = project;
            this.record     = record;

            Title           = "Group";

            BindingContext  = new GroupViewModel(project);

            Content = new ListView()
            {
                HasUnevenRows = true,

                ItemTemplate = new DataTemplate(() =>
                {
                    var label = new Label();
                    label.SetBinding(Label.TextProperty, "name");

                    var viewCell = new ViewCell
                    {
                        View = new StackLayout()
                        {
                            Padding = new Thickness(15, 15, 15, 15),
                            
                            Children = {
                    
                                label
                            }
                        }
                    };

                    return viewCell;
                })
            };


            ((ListView)Content).SetBinding(ItemsView<Cell>.ItemsSourceProperty, "groups");
            ((ListView)Content).ItemTapped += OnItemTapped;
            ((ListView)Content).ItemSelected += OnItemSelected;
        }

        /// <summary>
        /// Clearing the selection lets the same row be chosen again. It raises ItemSelected with a
        /// null item, which OnItemSelected returns on.
        /// </summary>
        public void OnItemTapped(object sender, ItemTappedEventArgs args)
        {
            ((ListView)sender).SelectedItem = null;
        }

        public async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            try
            {
                var group       = args.SelectedItem as TaxonGroup;
                if (group == null)
                {
                    return;
                }

                record.common   = group.name;
                // The key is found by comparing each group entry's value with == against the
                // tapped item. First throws when nothing matches; the catch below then skips
                // navigation, but record.common has already been changed.
                record.groupId  = project.group.First(g => g.Value == group).Key;
                // Resetting the taxon forces a new choice in TaxonBrowseView under the new group.
                record.taxonId  = 0;
                record.taxon    = string.Empty;
                await Navigation.PushAsync(new TaxonBrowseView(project, record));
            } catch (Exception)
            {

            }
        }
    }
}
