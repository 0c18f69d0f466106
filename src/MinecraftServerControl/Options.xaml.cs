/*
 * Lets the user edit the saved application settings. The constructor copies each setting into a
 * text box or check box, and the save handler copies them back, persists them and closes the
 * dialog with a true result; closing any other way leaves the stored settings untouched.
 */
using System.Windows;

namespace MinecraftServerControl
{
    /// <summary>
    /// Interaction logic for Options.xaml
    /// </summary>
    public partial class Options : Window
    {
        public Options()
        {
            InitializeComponent();

            var settings = Properties.Settings.Default;
            txtJavaLocation.Text = settings.javaLocation;
            txtServerLocation.Text = settings.serverLocation;
            txtServerName.Text = settings.serverName;
            txtStopBat.Text = settings.stopBat;
            chkShowNewInfoPopup.IsChecked = settings.showNewInfoPopup;
            chkHideControlerOnStartup.IsChecked = settings.hideControlerOnStartup;
            chkHideServerOnStart.IsChecked = settings.hideServerOnStart;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            var settings = Properties.Settings.Default;
            settings.javaLocation = txtJavaLocation.Text;
            settings.serverLocation = txtServerLocation.Text;
            settings.serverName = txtServerName.Text;
            settings.stopBat = txtStopBat.Text;
            // IsChecked is a nullable bool, so comparing with true turns both unchecked and
            // indeterminate (null) into false.
            settings.showNewInfoPopup = chkShowNewInfoPopup.IsChecked == true;
            settings.hideControlerOnStartup = chkHideControlerOnStartup.IsChecked == true;
            settings.hideServerOnStart = chkHideServerOnStart.IsChecked == true;
            settings.Save();

            // For a window opened with ShowDialog, setting this closes it and makes ShowDialog
            // return true.
            DialogResult = true;
        }
    }
}
