/*
 * Replaces the Android background of every Xamarin.Forms Picker with a dark rounded rectangle that
 * has a one-pixel border. The border color is chosen once, when the element attaches, from the
 * control's Activated state at that moment.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(Picker), typeof(CaldaNo.Droid.Renderers.CustomPickerRenderer))]

namespace CaldaNo.Droid.Renderers
{
    public class CustomPickerRenderer : PickerRenderer
    {
        Context context;
        public CustomPickerRenderer(Context context) : base(context)
        {
            // The context is kept for DpToPixels, which needs the display metrics.
            this.context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> args)
        {
            base.OnElementChanged(args);
            if (Control != null)
            {
                var gd = new GradientDrawable();
                gd.SetShape(ShapeType.Rectangle);
                gd.SetColor(Color.Rgb(32, 36, 41));
                if (Control.Activated == true)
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
