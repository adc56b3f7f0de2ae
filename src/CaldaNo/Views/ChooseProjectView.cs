/*
 * Lists the available projects from ProjectsViewModel and, on selection, starts a new record for
 * that project and opens LocationView. The loaded project is cached on the App instance together
 * with its uuid, so picking the same project again skips loading. The view model's IsLoading flag
 * drives the loading overlay around the list.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

using CaldaNo.Helpers;
using CaldaNo.Models;
using CaldaNo.Models.Projects;
using CaldaNo.ViewModels;

namespace CaldaNo.Views {
    public class ChooseProjectView : ContentPage {
        private ProjectsViewModel vm = new ProjectsViewModel();

        public ChooseProjectView() {
            On<iOS>().SetUseSafeArea(true);

            Title = "Choose a Project";

            BindingContext = vm;

            ListView lv = new ListView() {
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() => {
                    Label lbl = new Label();
                    lbl.SetBinding(Label.TextProperty, "name");

                    return new ViewCell() {
                        View = new StackLayout() {
                            Padding = new Thickness(15, 15, 15, 15),
                            Spacing = 1,
                            Children = {
                                lbl
                            }
                        }
                    };
                })
            };
            lv.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Projects");
            lv.ItemTapped += OnItemTapped;
            lv.ItemSelected += OnItemSelected;

            Content = Util.CreateLayoutWithLoadingIndicator(lv);
        }

        protected override void OnAppearing() {
            // This clears the loading overlay left from a selection when the user returns to this
            // page, for example by going back from LocationView.
            vm.IsLoading = false;
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs e) {
            ((ListView)sender).SelectedItem = null;
        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args) {
            try {
                ProjectEntry project = args.SelectedItem as ProjectEntry;
                if (project == null) { return; }

                App currApp = Application.Current as App;

                // The project is loaded only when its uuid differs from the cached one. Because
                // the uuid is assigned after the awaited load, a failing load leaves the previous
                // project and uuid in place.
                if (currApp.currentProjectUuid != project.uuid) {
                    vm.IsLoading = true;
                    vm.LoadingText = "Loading project";

                    currApp.currentProject = await Storage.LoadProject(project.uuid);
                    currApp.currentProjectUuid = project.uuid;
                }

                // Each selection creates a new Record tied to the current project's uuid.
                Record record = new Record(currApp.currentProjectUuid);
                await Navigation.PushAsync(new LocationView(currApp.currentProject, record));
            } catch (Exception ex) {
                await DisplayAlert("Error", ex.Message, "Ok");
            }

            // This runs after both the success path and the error alert, so the overlay never
            // stays up.
            vm.IsLoading = false;
        }
    }
}
