/*
 * Dark theme resource dictionary, whose entries are loaded from its compiled XAML when
 * constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorleRa.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DarkTheme : ResourceDictionary
    {
        public DarkTheme()
        {
            InitializeComponent();
        }
    }
}
