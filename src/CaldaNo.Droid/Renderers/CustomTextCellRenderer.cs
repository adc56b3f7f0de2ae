/*
 * Renders TextCell rows normally, except that a cell whose Text is null or empty becomes a hidden
 * row that takes no space in the list.
 */
using Android.Content;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(TextCell), typeof(CaldaNo.Droid.Renderers.CustomTextCellRenderer))]

namespace CaldaNo.Droid.Renderers
{
    public class CustomTextCellRenderer : TextCellRenderer
    {
        protected override View GetCellCore(Cell item, View convertView, ViewGroup parent, Context context)
        {
            // A row collapsed below has lost its children, so it is never reused for another cell.
            var view = base.GetCellCore(item, convertView?.Visibility == ViewStates.Gone ? null : convertView, parent, context) as ViewGroup;
            // The cast relies on this renderer being registered only for TextCell.
            if (string.IsNullOrEmpty((item as TextCell).Text))
            {
                view.Visibility = ViewStates.Gone;
                // Removing the children and zeroing the minimum height and padding leave the row
                // with no size.
                while (view.ChildCount > 0)
                {
                    view.RemoveViewAt(0);
                }
                view.SetMinimumHeight(0);
                view.SetPadding(0, 0, 0, 0);
            }
            return view;
        }
    }
}
