/*
 * Replaces the Android background of every Xamarin.Forms Entry with a dark rounded rectangle that
 * has a one-pixel border. The border color is chosen once, when the element attaches, from whether
 * the control has focus at that moment.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(Entry), typeof(CaldaNo.Droid.Renderers.CustomEntryRenderer))]

namespace CaldaNo.Droid.Renderers
{
    public class CustomEntryRenderer : EntryRenderer
    {
        Context context;
        public CustomEntryRenderer(Context context) : base(context)
        {
            // The context is kept for DpToPixels, which needs the display metrics.
            this.context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> args)
        {
            base.OnElementChanged(args);
            if (Control != null)
            {
                var gd = new GradientDrawable();
                gd.SetShape(ShapeType.Rectangle);
                gd.SetColor(Color.Rgb(32, 36, 41));
                if (Control.IsFocused == true)
                {
                    gd.SetStroke(1, Color.Rgb(3, 136, 181));
                }
                else
                {
                    gd.SetStroke(1, Color.Rgb(74, 77, 82));
                }
                // The corner radius is 2 dp converted to pixels. At density 3, for example, it
                // becomes 6 pixels.
                gd.SetCornerRadius(DpToPixels(2));

                Control.SetBackground(gd);
            }
        }

        protected float DpToPixels(float dp)
        {
            // Converts dp to pixels by multiplying by the display density.
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, context.Resources.DisplayMetrics);
        }
    }
}
