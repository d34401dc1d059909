using Xamarin.Forms;

namespace TorleRa.ViewModels
{
	/// <summary>
	/// A label whose Text is HTML; the Android renderer shows it formatted, with clickable links.
	/// </summary>
	public class HtmlFormattedLabel : Label
	{
	}
}
