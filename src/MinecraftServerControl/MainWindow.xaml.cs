/*
 * Provides the WPF control window and tray icon for the one ServerWrapper held by the App.
 * Buttons, tray items and menu items start and stop the server, show or hide its console window,
 * and run scripts or typed commands through the wrapper on worker tasks. The wrapper's
 * IsRunningChanged and OutputChanged events arrive off the UI thread. The first is passed through
 * the Dispatcher to flip the start/stop controls, and the second raises a tray balloon. The
 * isRunningBat flag refuses a second run while a script or command batch is active, and typed
 * command history is loaded from settings on construction and saved back when the window is
 * closed.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using H.NotifyIcon.Core;

using System.Threading.Tasks;

namespace MinecraftServerControl
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Past command-box contents, oldest first; loaded from settings in the constructor and
        /// saved back in Window_Closing.
        /// </summary>
        List<string> commandList;
        ServerWrapper server = ((App)Application.Current).server;
        /// <summary>
        /// Cursor into commandList for Ctrl+Up/Down recall; -5 means no recall has happened yet,
        /// and after a command run it is set to Count, one past the newest entry.
        /// </summary>
        int cmdListPos = -5;


        /// <summary>
        /// True while a script or command batch is running; runbatMI_Click and Window_Drop check it
        /// before starting another.
        /// </summary>
        bool isRunningBat = false;
        const string scriptRunningMessage = "A script is already running.\nPlease wait for that script to finish before starting another.";

        public MainWindow()
        {
            InitializeComponent();

            Title = App.prgmName;

            commandList = new List<string>();
            // The saved collection is null until history has been saved at least once.
            if (Properties.Settings.Default.previousCommands != null)
            {
                foreach (string Command in Properties.Settings.Default.previousCommands)
                {
                    commandList.Add(Command);
                }
            }

            server.IsRunningChanged += server_IsRunningChanged;
            server.OutputChanged += server_OutputChanged;
        }

        /// <summary>
        /// Raised on the wrapper's polling thread, so the control updates are queued onto the UI
        /// thread with BeginInvoke.
        /// </summary>
        void server_IsRunningChanged()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (server.IsRunning)
                    startStops_Start();
                else
                    startStops_Stop();
            }));
        }

        /// <summary>
        /// Runs on the thread that delivers process output, once per non-empty line, and shows a
        /// balloon only when the popup setting is on.
        /// </summary>
        void server_OutputChanged()
        {
            if (Properties.Settings.Default.showNewInfoPopup == true)
            {
                taskbarNotifyIcon.ShowNotification(App.prgmName, "New Message:" + Environment.NewLine + server.NewOutput, NotificationIcon.Info);
            }
        }

        private void runbatMI_Click(object sender, RoutedEventArgs e)
        {
            if (isRunningBat == false)
            {
                var OFD = new Microsoft.Win32.OpenFileDialog();
                OFD.Filter = "Minecraft Server Script (.mss) | *.mss|All Files |*.*";

                if (OFD.ShowDialog() == true && OFD.FileName != "")
                {
                    runbat(OFD.FileName);
                }
            }
            else
            {
                commonDiags.commonDiags.errorMessage(scriptRunningMessage, App.prgmName);
            }
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Note that you can have more than one file.
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

                // Only the first dropped file is used; its extension is the text after the last
                // dot, compared case-sensitively, so "run.mss" is accepted but "run.MSS" or a name
                // with no dot is ignored.
                string[] fileParts = files[0].Split('.');
                if (fileParts[fileParts.Length - 1] == "txt" || fileParts[fileParts.Length - 1] == "mss")
                {
                    if (isRunningBat == false)
                        runbat(files[0]);
                    else
                        commonDiags.commonDiags.errorMessage(scriptRunningMessage, App.prgmName);
                }
            }
        }

        /// <summary>
        /// The flag and label are set after the script is handed to the wrapper; the completion
        /// callback runs on a worker task and clears them back on the UI thread via BeginInvoke.
        /// </summary>
        public void runbat(string filename)
        {
            server.RunBatAsync(filename, () =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    batRunning.Content = "";
                    isRunningBat = false;
                }));
            });

            isRunningBat = true;
            batRunning.Content = "Script Running.  Do not start another!";
        }

        private void quitMI_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void optionsMI_Click(object sender, RoutedEventArgs e)
        {
            Options s = new Options();
            var saved = s.ShowDialog();

            if (saved == true)
            {
                commonDiags.commonDiags.infoMessage("New Settings saved.", App.prgmName);
            }
        }

        /// <summary>
        /// Ctrl+Enter runs the box; Ctrl+Up/Down walk the history, clamped at both ends. With three
        /// entries and no recall yet, Ctrl+Up sets the cursor to 3 and decrements it to 2, showing
        /// the newest entry; Ctrl+Down from the unset state goes 2, then 3, clamped back to 2, also
        /// showing the newest.
        /// </summary>
        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.Return)
            {
                runCmdBox();
            }

            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.Down && commandList.Count > 0)
            {
                if (cmdListPos == -5)
                    cmdListPos = commandList.Count - 1;

                cmdListPos++;
                if (cmdListPos > commandList.Count - 1)
                    cmdListPos = commandList.Count - 1;

                textBox1.Text = commandList[cmdListPos];
            }

            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.Up && commandList.Count > 0)
            {
                if (cmdListPos == -5)
                    cmdListPos = commandList.Count;

                cmdListPos--;
                if (cmdListPos < 0)
                    cmdListPos = 0;

                textBox1.Text = commandList[cmdListPos];
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            runCmdBox();
        }

        void runCmdBox()
        {
            batRunning.Content = "Commands Running. Do not start another!";

            textBox1.IsEnabled = false;
            isRunningBat = true;
            // Splitting on both the CR and LF characters turns "a\r\nb" into "a", "", "b"; the
            // empty pieces are skipped below.
            string[] commands = textBox1.Text.Split(Environment.NewLine.ToCharArray());
            // Commands run in order on a worker task so wait lines do not block the UI; an
            // exception stops the remaining commands and is reported, and the cleanup after it
            // still runs.
            var t = new Task(() =>
                {
                    try
                    {
                        foreach (string command in commands)
                        {
                            if (command != "")
                            {
                                server.SpecialCommands(command);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        commonDiags.commonDiags.errorMessage(ex.Message, App.prgmName);
                    }
                    
                    // Invoke blocks until the UI thread has stored the text in history and
                    // re-enabled the box, so the cursor set next already counts the new entry.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        commandList.Add(textBox1.Text);
                        textBox1.Text = "";
                        batRunning.Content = "";
                        textBox1.IsEnabled = true;
                    }));
                    cmdListPos = commandList.Count;

                    isRunningBat = false;
                });
            t.Start();
        }

        /// <summary>
        /// Cancelling the close keeps the application alive in the tray with both its own window
        /// and the server console hidden; quitMI_Click's Shutdown ends it.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            System.Collections.Specialized.StringCollection arr = new System.Collections.Specialized.StringCollection();
            arr.AddRange(commandList.ToArray());
            Properties.Settings.Default.previousCommands = arr;
            Properties.Settings.Default.Save();

            this.WindowState = WindowState.Minimized;
            this.Hide();

            server.Minimize();
            server.Hide();

            e.Cancel = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            startStops_Start();

            server.Start();

            if (Properties.Settings.Default.hideControlerOnStartup)
            {
                Hide();
            }
        }

        private void helpMI_Click(object sender, RoutedEventArgs e)
        {
			Help h = new Help();
			h.ShowDialog();
        }

        private void aboutMI_Click(object sender, RoutedEventArgs e)
        {
            About a = new About();
            a.ShowDialog();
        }

        /// <summary>
        /// Each start/stop handler updates the controls first and then calls the wrapper; the
        /// polling thread's IsRunningChanged later sets them again from the real process state.
        /// </summary>
        private void thiStart_Click(object sender, EventArgs e)
        {
            startStops_Start();

            server.Start();
        }

        private void thiStop_Click(object sender, EventArgs e)
        {
            startStops_Stop();

            server.Stop();
        }

        private void tiMIstart_Click(object sender, RoutedEventArgs e)
        {
            startStops_Start();

            server.Start();
        }

        private void tiMIstop_Click(object sender, RoutedEventArgs e)
        {
            startStops_Stop();

            server.Stop();
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            startStops_Start();

            server.Start();
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            startStops_Stop();

            server.Stop();
        }

        /// <summary>
        /// Keeps the three start controls (tray header item, tray menu item, toolbar button) and
        /// the three stop controls in opposite enabled states; a black mask with alpha 125 of 255
        /// dims the disabled button's image, and a null mask shows it fully.
        /// </summary>
        void startStops_Start()
        {
            thiStop.IsEnabled = true;
            tiMIstop.IsEnabled = true;
            btnStop.IsEnabled = true;
            ((Image)btnStop.Content).OpacityMask = null;

            thiStart.IsEnabled = false;
            tiMIstart.IsEnabled = false;
            btnStart.IsEnabled = false;
            ((Image)btnStart.Content).OpacityMask = new SolidColorBrush(Color.FromArgb(125, 0, 0, 0));
        }

        void startStops_Stop()
        {
            thiStop.IsEnabled = false;
            tiMIstop.IsEnabled = false;
            btnStop.IsEnabled = false;
            ((Image)btnStop.Content).OpacityMask = new SolidColorBrush(Color.FromArgb(125, 0, 0, 0));

            thiStart.IsEnabled = true;
            tiMIstart.IsEnabled = true;
            btnStart.IsEnabled = true;
            ((Image)btnStart.Content).OpacityMask = null;
        }

        private void taskbarNotifyIcon_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            this.Show();
            this.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// State 0 is what the wrapper's Hide sets, so this toggles the console: a hidden console
        /// is restored, any other state is hidden.
        /// </summary>
        private void tiMIshowserver_Click(object sender, RoutedEventArgs e)
        {
            if (server.State == 0)
                server.Restore();
            else
                server.Hide();
        }

        private void thiShowHide_Click(object sender, EventArgs e)
        {
            if (server.State == 0)
                server.Restore();
            else
                server.Hide();
        }
    }
}
