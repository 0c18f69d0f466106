using System.Windows;

namespace MinecraftServerControl
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static string prgmName = "Minecraft Server Control";

        /// <summary>
        /// One ServerWrapper for the whole app, created with App before any window.
        /// </summary>
        internal ServerWrapper server = new ServerWrapper();
    }
}
