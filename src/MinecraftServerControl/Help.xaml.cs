using System.Windows;

namespace MinecraftServerControl
{
    /// <summary>
    /// Interaction logic for Help.xaml
    /// </summary>
    public partial class Help : Window
    {
        public Help()
        {
            // All of this window's content comes from Help.xaml.
            InitializeComponent();
        }
    }
}
