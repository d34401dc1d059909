/*
 * Image subclass with four bindable properties for border thickness, round ratio, border colour
 * and fill colour, each with a default value and two-way binding; this class only stores the
 * values and draws none of them itself.
 */
namespace TorleRa.ViewModels
{
    using Xamarin.Forms;


    public class ImageCircle : Image
    {
        /// <summary>
        /// The default is 0, so there is no border unless one is set. TwoWay means bindings made
        /// without an explicit mode also write changes back to their source.
        /// </summary>
        public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create(
        nameof(BorderThickness), typeof(float), typeof(ImageCircle), default(float), BindingMode.TwoWay);

        public float BorderThickness
        {
            get { return (float)this.GetValue(BorderThicknessProperty); }
            set { this.SetValue(BorderThicknessProperty, value); }
        }

        /// <summary>
        /// The default is 1.0. The literal is cast to float because the default must match the
        /// declared float type, or Create throws.
        /// </summary>
        public static readonly BindableProperty RoundRatioProperty = BindableProperty.Create(
        nameof(RoundRatio), typeof(float), typeof(ImageCircle), (float)1.0, BindingMode.TwoWay);

        public float RoundRatio
        {
            get { return (float)this.GetValue(RoundRatioProperty); }
            set { this.SetValue(RoundRatioProperty, value); }
        }

        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
           nameof(BorderColor), typeof(Color), typeof(ImageCircle), Color.White, BindingMode.TwoWay);

        public Color BorderColor
        {
            get { return (Color)this.GetValue(BorderColorProperty); }
            set { this.SetValue(BorderColorProperty, value); }
        }

        /// <summary>
        /// The default is Transparent, so no fill shows unless one is set.
        /// </summary>
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(
        nameof(FillColor), typeof(Color), typeof(ImageCircle), Color.Transparent, BindingMode.TwoWay);

        public Color FillColor
        {
            get { return (Color)this.GetValue(FillColorProperty); }
            set { this.SetValue(FillColorProperty, value); }
        }
    }
}
