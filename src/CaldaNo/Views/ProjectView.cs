/*
 * Builds, in code, a detail page for one project entry. Labels, a logo image, a default-project
 * switch and update and delete buttons are all bound to a ProjectViewModel made from that entry.
 * The switch also pushes its new value into the view model through a handler, and every time the
 * page appears the view model is asked to refresh. The scrolling layout is wrapped by a helper
 * that adds a loading indicator over it.
 */
using System.ComponentModel;
using Xamarin.Forms;

using CaldaNo.Helpers;
using CaldaNo.Models.Projects;
using CaldaNo.ViewModels;

namespace CaldaNo.Views
{
	/// <summary>
	/// Project detail view.
	/// </summary>
	public class ProjectView : ContentPage
	{
		/// <summary>
		/// Kept so the toggle handler and OnAppearing reach the same view model that the bindings
		/// use.
		/// </summary>
		ProjectViewModel vm;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:CaldaNo.Views.ProjectView"/> class.
		/// </summary>
		/// <param name="project">Project.</param>
		public ProjectView(ProjectEntry project)
		{
			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

			vm = new ProjectViewModel(project);

			BindingContext = vm;

			// The title is set once from the entry and is not bound, so later name changes in the
			// view model do not reach it.
			Title = project.name;

			var nameLabel = new Label
			{
				FontAttributes = FontAttributes.Bold
			};

			nameLabel.SetBinding(Label.TextProperty, "Name");

			var descriptionLabel = new Label();

			descriptionLabel.SetBinding(Label.TextProperty, "Description");

			var logoImage = new Image {
				Margin = new Thickness(0, 0, 0, 15),
				Scale = 1.0,
				Aspect = Aspect.AspectFit
			};

			logoImage.SetBinding(Image.SourceProperty, "Logo");
			// The logo takes no space when HasLogo is false, so the page then starts with the
			// name.
			logoImage.SetBinding(IsVisibleProperty, "HasLogo");

			var defaultSwitch = new Switch { };

			defaultSwitch.SetBinding(Switch.IsToggledProperty, "IsDefaultProject");

			defaultSwitch.Toggled += OnDefaultToggled;

			var updateButton = new Button
			{
				Text = "Update Settings"
			};

			updateButton.SetBinding(Button.CommandProperty, "UpdateProjectClicked");

			var deleteButton = new Button
			{
				Text = "Delete This Project"
			};

			deleteButton.SetBinding(Button.CommandProperty, "DeleteProjectClicked");

			// Hidden for the default project, so that project cannot be deleted from here.
			deleteButton.SetBinding(IsVisibleProperty, "IsNotDefaultProject");

			var layout = new StackLayout
			{
				Padding = new Thickness(15, 15, 15, 15),
				Children = {
					logoImage,
					nameLabel,
					descriptionLabel,
					new StackLayout {
						Padding = new Thickness(0, 15, 0, 15),
						Orientation = StackOrientation.Horizontal,
						Children = {
							defaultSwitch,
							new Label { Text = "Use as default project" }
						}
					},
					updateButton,
					deleteButton
				}
			};

			var scroll = new ScrollView
			{
				Content = layout
			};

			Content = Util.CreateLayoutWithLoadingIndicator(scroll);
		}

		void OnDefaultToggled(object sender, ToggledEventArgs args)
		{
			// The two-way switch binding alone does not set this, so the handler forwards the new
			// value explicitly.
			vm.SetDefaultProject = args.Value;
		}

		protected override void OnAppearing() {
			vm.UpdateView();
		}
	}
}
