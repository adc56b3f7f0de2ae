/*
 * Builds an input form from project.fields, choosing one control per field by its type string,
 * prefilling it from the record's value under the field key, and remembering the control in the
 * fields dictionary. On Continue, the fields are walked again and each control's value is turned
 * back into a string and written into the record. The first required field left empty stops the
 * walk with an alert; if every field passes, ReviewRecordView is pushed with the same project and
 * record. The types handled are "string", "number", "text", "boolean" and "enum". Any other type
 * throws: in the constructor that exception escapes, while in the continue handler it is caught
 * and shown.
 */
using System;

using Xamarin.Forms;
using CaldaNo.Helpers;
using CaldaNo.Models;
using CaldaNo.Models.Projects;
using System.Collections.Generic;

namespace CaldaNo.Views
{
    public class FieldsView : ContentPage
    {

        Project project;
        Record record;

        /// <summary>
        /// Maps each field key to the control made for it. OnContinueClicked casts each entry back
        /// to the type created here for the same field type, so the two switches must stay in step.
        /// </summary>
        Dictionary<string, View> fields;

        public FieldsView(Project project, Record record)
        {
            fields = new Dictionary<string, View>();

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            this.project = project;
            this.record = record;

            Title = "Additional Information";

            var layout = new StackLayout()
            {
                Padding = new Thickness(15, 15, 15, 15)
            };

            foreach (var field in project.fields)
            {
                switch (field.Value.type)
                {
                    case "string":
                        fields[field.Key]   = new Entry() { Text = record[field.Key] };
                        layout.Children.Add(CreateVerticalLayoutForField(field.Value.label, fields[field.Key], field.Value.required));
                        break;
                    case "number":
                        // The numeric keyboard only changes input; the value is still kept and
                        // written back as unvalidated text.
                        fields[field.Key]   = new Entry() { Text = record[field.Key], Keyboard = Keyboard.Numeric };
                        layout.Children.Add(CreateVerticalLayoutForField(field.Value.label, fields[field.Key], field.Value.required));
                        break;
                    case "text":
                        fields[field.Key]   = new Editor() { Text = record[field.Key], HeightRequest = 100 };
                        layout.Children.Add(CreateVerticalLayoutForField(field.Value.label, fields[field.Key], field.Value.required));
                        break;
                    case "boolean":
                        // A stored "true" or "1" turns the switch on; any other value, including
                        // empty or null, leaves it off. It is written back as "true" or "false".
                        fields[field.Key]   = new Switch() { IsToggled = record[field.Key] == "true" || record[field.Key] == "1" };
                        layout.Children.Add(CreateHorizontalLayoutForField(field.Value.label, fields[field.Key]));
                        break;
                    case "enum":
                        // The index tracks each option's position so a match can set
                        // SelectedIndex. For example, options "a","b" with stored value "b" select
                        // index 1. No match leaves the picker unselected; if several options
                        // match, the last one wins.
                        var index           = 0;

                        fields[field.Key]   = new Picker();
                        foreach (var option in field.Value.options)
                        {
                            ((Picker)fields[field.Key]).Items.Add(option);

                            if (option == record[field.Key])
                            {
                                ((Picker)fields[field.Key]).SelectedIndex = index;
                            }

                            index++;
                        }

                        var clearBtn = new Button()
                        {
                            ImageSource = ImageSource.FromFile("Close.png")
                        };
                        clearBtn.Clicked += OnResetClicked;
                        // CommandParameter carries the picker so OnResetClicked knows which one to
                        // clear; no command is bound.
                        clearBtn.CommandParameter = fields[field.Key];

                        var boxLayout = new Grid();
                        boxLayout.ColumnSpacing = 0;
                        boxLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                        // The picker takes the remaining width, and the clear button gets a fixed
                        // column of 50 units.
                        boxLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50) });

                        boxLayout.Children.Add(fields[field.Key], 0, 0);
                        boxLayout.Children.Add(clearBtn, 1, 0);
                        layout.Children.Add(CreateVerticalLayoutForField(field.Value.label, boxLayout, field.Value.required));

                        break;
                    default:
                        throw new Exception("Unknown field type for " + field.Key);
                }
            }

            var continueButton = new Button()
            {
                Text = "Continue"
            };
            continueButton.Clicked += OnContinueClicked;

            layout.Children.Add(continueButton);

            Content = new ScrollView() { Content = layout };
        }

        protected void OnResetClicked(object sender, EventArgs args)
        {
            var button = sender as Button;
            var picker = button.CommandParameter as Picker;
            // An index of -1 clears the choice, which OnContinueClicked then stores as an empty
            // string.
            picker.SelectedIndex = -1;
        }

        protected async void OnContinueClicked(object sender, EventArgs args)
        {
            try
            {
                foreach (var field in project.fields)
                {
                    switch (field.Value.type)
                    {
                        case "string":
                        case "number":
                            record[field.Key]   = ((Entry)fields[field.Key]).Text;
                            break;
                        case "text":
                            record[field.Key]   = ((Editor)fields[field.Key]).Text;
                            break;
                        case "boolean":
                            record[field.Key]   = ((Switch)fields[field.Key]).IsToggled ? "true" : "false";
                            break;
                        case "enum":
                            var picker = (Picker)fields[field.Key];

                            if (picker.SelectedIndex >= 0)
                            {
                                // The stored value is the option's text, not its index, which is
                                // also what the constructor matches against when reloading.
                                record[field.Key]   = picker.Items[picker.SelectedIndex];
                            }
                            else
                            {
                                record[field.Key]   = string.Empty;
                            }
                            break;
                        default:
                            throw new Exception("Unknown field type for " + field.Key);
                    }

                    // The check runs after the value is written, so fields before a failing
                    // required field keep their new values in the record.
                    if (field.Value.required && string.IsNullOrEmpty(record[field.Key]))
                    {
                        await DisplayAlert("Error", field.Value.label + " is a required field.", "Ok");
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                await DisplayAlert("Error", e.Message, "Ok");
                return;
            }

            await Navigation.PushAsync(new ReviewRecordView(project, record));
        }

        /// <summary>
        /// Required fields get a red asterisk after the label text.
        /// </summary>
        private StackLayout CreateVerticalLayoutForField(string label, View field, bool required)
        {
            var formattedString = new FormattedString();
            formattedString.Spans.Add(new Span() { Text = label });

            if (required)
            {
                formattedString.Spans.Add(new Span() { Text = "*", ForegroundColor = Color.Red });
            }

            return new StackLayout()
            {
                Padding = new Thickness(0, 0, 0, 15),

                Children = {
                    new Label() { FormattedText = formattedString },
                    field
                }
            };
        }

        /// <summary>
        /// Used only for boolean switches, which are placed before their label and get no required
        /// marker.
        /// </summary>
        private StackLayout CreateHorizontalLayoutForField(string label, View field)
        {
            return new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 0, 0, 15),

                Children = {
                    field,
                    new Label() { Text = label, VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center }
                }
            };
        }
    }
}
