/*
 * Fills the About window with the program name from App.prgmName and the version of the running
 * assembly.
 */
using System.Reflection;
using System.Windows;

namespace MinecraftServerControl
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();

            Title = "About " + App.prgmName;
            txtName.Text = App.prgmName;
            // The version is read from this executing assembly's name, not from settings.
            txtVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
