/*
 * A routing effect that resolves to the platform effect registered as TorleRa.LabelShadowEffect;
 * its properties hold the shadow radius, color and X/Y offsets.
 */
using Xamarin.Forms;

namespace TorleRa.ViewModels
{
	public class ShadowEffect : RoutingEffect
	{
		public float Radius { get; set;  }
		public Color Color { get; set; }
		public float DistanceX { get; set; }
		public float DistanceY { get; set; }

		public ShadowEffect() : base("TorleRa.LabelShadowEffect") { }
	}
}
