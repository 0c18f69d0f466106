/*
 * Runs a Java Minecraft server jar as a child process and wraps it for the control window. Start
 * launches the process with redirected standard streams plus a background polling thread; output
 * lines come back through OutputChanged, and the poller raises IsRunningChanged and StateChanged
 * as the process exits or its console window changes state. Commands reach the server through
 * SendCommand, written to standard input or typed into the console with AutoIt, and
 * SpecialCommands layers a small script language on top for RunBat and RunBatAsync. IsRunning and
 * State are written both by the poller and by the public methods.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using AutoItX3Lib;
using ProcessWindowState;

namespace MinecraftServerControl
{
    class ServerWrapper
    {
        /// <summary>
        /// Static initializers read these settings once, when the type is first used, so later
        /// edits to the settings are not seen by this class.
        /// </summary>
        static string javaLocation = Properties.Settings.Default.javaLocation;
        static string serverLocation = Properties.Settings.Default.serverLocation;
        static string serverFilename = Properties.Settings.Default.serverName;

        bool usingAU3 = false;

        /// <summary>
        /// One Process object is reused for every start; before it is first started, reading
        /// HasExited throws, which the polling loop treats as not running.
        /// </summary>
        Process serverProcess = new Process();
        /// <summary>
        /// Standard input of the running server, written by SendCommand when AutoIt is not in use.
        /// </summary>
        public StreamWriter serverInput;

        public delegate void ServerEventHandler();
        public event ServerEventHandler IsRunningChanged;
        public event ServerEventHandler OutputChanged;
        public event ServerEventHandler StateChanged;
        /// <summary>
        /// Window state code matching the ShowWindow values used below: 0 hidden, 1 normal, 2
        /// minimized, 3 maximized.
        /// </summary>
        public int State { get; private set; }
        public bool IsRunning { get; private set; }
        public string NewOutput { get; private set; }
        public string AllOutput { get; private set; }

        /// <summary>
        /// Values from the poller's previous pass, so change events fire only on transitions.
        /// </summary>
        bool lastIsRunning = false;
        int lastState = 0;

        public ServerWrapper()
        {
            IsRunning = false;
            // The wrapper subscribes to its own event so output reading is cancelled and the log
            // cleared when the poller sees the process exit.
            IsRunningChanged += ServerWrapper_IsRunningChanged;
        }

        void ServerWrapper_IsRunningChanged()
        {
            if (IsRunning == false)
            {
                serverProcess.CancelErrorRead();
                serverProcess.CancelOutputRead();
                AllOutput = "";
            }
        }

        public void SendCommand(string command)
        {
            if (IsRunning == false)
            {
                Start();
            }

            if (usingAU3)
            {
                var au3 = new AutoItX3Lib.AutoItX3Class();

                au3.WinActivate("Minecraft server", "");
                while (au3.WinActive("Minecraft server", "") == 0) ;

                // These characters are special in AutoIt's Send, so each is wrapped in braces to
                // be typed literally; "say 1+1" becomes "say 1{+}1".
                command = command.Replace("{", "{{}").Replace("}", "{}}"
                    ).Replace("!", "{!}").Replace("#", "{#}").Replace("+", "{+}").Replace("^", "{^}");

                au3.WinSetState("Minecraft server", "", au3.SW_SHOWMAXIMIZED);

                au3.MouseClick("LEFT", 407, 711);

                // Ctrl+A then Backspace clears any text already in the input field before the
                // command is typed.
                au3.Send("^a{BS}");
                au3.Send(command + "{ENTER}");

                au3.WinSetState("Minecraft server", "", au3.SW_SHOWNORMAL);

                au3.WinActivate(App.prgmName, "");
            }
            else
            {
                serverInput.WriteLine(command);
            }
        }

        /// <summary>
        /// Makes sure a polling thread is alive, then launches the server only if the poller has
        /// not reported it running.
        /// </summary>
        public void Start()
        {
            if (eventThread == null || !eventThread.IsAlive)
            {
                eventThreadShouldStop = false;
                eventThread = new Thread(RunEventer);
                eventThread.Name = "Server Event Thread";
                eventThread.IsBackground = true;
                eventThread.Start();

                // Gives the new poller time for its first pass, which sets IsRunning before it is
                // checked below.
                Thread.Sleep(400);
            }

            //Check to make sure the server is not already running before attempting to start server.
            if (IsRunning == false)
            {
                // The jar path is plain concatenation, so serverLocation must end with a directory
                // separator, e.g. "C:\srv\" + "server.jar"; the heap is fixed at 1024 MB for both
                // initial and maximum size.
                var info = new ProcessStartInfo(javaLocation, "-Xmx1024M -Xms1024M -jar \"" + serverLocation + serverFilename + "\"");
                info.RedirectStandardOutput = true;
                info.RedirectStandardInput = true;
                info.RedirectStandardError = true;
                info.UseShellExecute = false;
                info.WorkingDirectory = serverLocation;
                info.CreateNoWindow = true;

                serverProcess.StartInfo = info;
                try
                {
                    serverProcess.Start();
                }
                catch (Exception ex)
                {
                    commonDiags.commonDiags.errorMessage(ex.Message, App.prgmName);
                    return;
                }
                serverInput = serverProcess.StandardInput;

                // Standard output and standard error feed the same handler, so both show up as one
                // output stream.
                serverProcess.OutputDataReceived += serverProcess_OutputDataReceived;
                serverProcess.ErrorDataReceived += serverProcess_OutputDataReceived;

                serverProcess.BeginOutputReadLine();
                serverProcess.BeginErrorReadLine();

                // The pause gives the process time to create its window before it is hidden.
                if (Properties.Settings.Default.hideServerOnStart)
                {
                    Thread.Sleep(1500);
                    Hide();
                }

                usingAU3 = false;
            }
        }

        /// <summary>
        /// Lines arriving before the poller has set IsRunning are dropped. AllOutput joins lines
        /// with no separator, and the null that marks end of stream is stored in NewOutput but
        /// raises no event.
        /// </summary>
        void serverProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (IsRunning == true)
            {
                NewOutput = e.Data;
                AllOutput += e.Data;

                if (OutputChanged != null && e.Data != "" && e.Data != null)
                {
                    OutputChanged();
                }
            }
        }

        /// <summary>
        /// Ends the poller's loop after its current pass; the next Start sees the thread dead and
        /// creates a new one. A configured stop script runs synchronously in place of the plain
        /// stop command.
        /// </summary>
        public void Stop()
        {
            eventThreadShouldStop = true;
            if (IsRunning == true)
            {
                if (Properties.Settings.Default.stopBat != "")
                {
                    RunBat(Properties.Settings.Default.stopBat);
                }
                else
                {
                    SendCommand("stop");
                }
            }

            try
            {
                serverProcess.CancelErrorRead();
                serverProcess.CancelOutputRead();
            }
            catch (InvalidOperationException)
            {
                //No read was begun: the server did not start.
            }
            AllOutput = "";
        }

        /// <summary>
        /// Like Stop but always sends the plain stop command, ignoring any configured stop script;
        /// the stop-control script line uses it.
        /// </summary>
        public void HardStop()
        {
            eventThreadShouldStop = true;
            if (IsRunning == true)
            {
                SendCommand("stop");
            }

            try
            {
                serverProcess.CancelErrorRead();
                serverProcess.CancelOutputRead();
            }
            catch (InvalidOperationException)
            {
                //No read was begun: the server did not start.
            }
            AllOutput = "";
        }


        public void RunBatAsync(string fileName)
        {
            RunBatAsync(fileName, null);
        }

        /// <summary>
        /// Starts the server if needed, then runs the script on a worker task and calls runWhenDone
        /// there afterwards, also after a failed script, since RunBat catches and reports errors.
        /// </summary>
        public void RunBatAsync(string fileName, Action runWhenDone)
        {
            if (IsRunning == false)
            {
                Start();
            }

            var t = new Task(() =>
                {
                    RunBat(fileName);
                    if (runWhenDone != null)
                        runWhenDone();
                });
            t.Start();
        }

        /// <summary>
        /// Any exception from reading the file or running a line aborts the rest of the script and
        /// is shown as an error message.
        /// </summary>
        public void RunBat(string fileName)
        {
            try
            {
                parse(fileName);
            }
            catch (Exception ex)
            {
                commonDiags.commonDiags.errorMessage(ex.Message, App.prgmName);
            }
        }

        /// <summary>
        /// Lines run one at a time on the calling thread; a nested run line parses its whole file
        /// before the next line here continues.
        /// </summary>
        void parse(string fileName)
        {
            var reader = new StreamReader(fileName);

            while (!reader.EndOfStream)
            {
                var command = reader.ReadLine();
                SpecialCommands(command);
            }
            reader.Close();
        }

        /// <summary>
        /// Script line rules: lines starting with // or # are skipped; "wait N" sleeps N seconds
        /// (for "wait 5", Substring(5) is "5", giving 5000 ms); "run FILE" runs another script;
        /// "stop-control" stops the server and exits the application; anything else goes to the
        /// server. The keyword checks use StartsWith and expect exactly one separator character
        /// after the keyword.
        /// </summary>
        public void SpecialCommands(string command)
        {
            if (command.StartsWith("//") || command.StartsWith("#"))
                return;

            if (command.StartsWith("wait"))
            {
                Thread.Sleep(Int32.Parse(command.Substring(5)) * 1000);
                return;
            }

            if (command.StartsWith("run"))
            {
                parse(command.Substring(4));
                return;
            }

            if (command == "stop-control")
            {
                HardStop();
                Thread.Sleep(50);
                // This runs on a worker task, so Shutdown is marshalled onto the application's UI
                // thread and Invoke waits for it.
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    App.Current.Shutdown();
                }));
                return;
            }

            SendCommand(command);
        }

        /// <summary>
        /// Win32 ShowWindow; the codes passed below are SW_HIDE 0, SW_SHOWNORMAL 1,
        /// SW_SHOWMINIMIZED 2 and SW_MAXIMIZE 3.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public override string ToString()
        {
            return IsRunning.ToString();
        }

        /// <summary>
        /// Each window method does nothing while the server is not running, and sets State directly
        /// without waiting for the poller.
        /// </summary>
        public void Minimize()
        {
            if (IsRunning == true)
            {
                if (!usingAU3)
                    ShowWindow(serverProcess.MainWindowHandle, 2);
                else
                {
                    var AU3 = new AutoItX3Lib.AutoItX3Class();
                }
                State = 2;
            }
        }

        public void Hide()
        {
            if (IsRunning == true)
            {
                if (!usingAU3)
                    ShowWindow(serverProcess.MainWindowHandle, 0);
                else
                {
                    var AU3 = new AutoItX3Lib.AutoItX3Class();
                }
                State = 0;
            }
        }

        public void Maximize()
        {
            if (IsRunning == true)
            {
                if (!usingAU3)
                    ShowWindow(serverProcess.MainWindowHandle, 3);
                else
                {
                    var AU3 = new AutoItX3Lib.AutoItX3Class();
                }
                State = 3;
            }
        }

        public void Restore()
        {
            if (IsRunning == true)
            {
                if (!usingAU3)
                    ShowWindow(serverProcess.MainWindowHandle, 1);
                else
                {
                    var AU3 = new AutoItX3Lib.AutoItX3Class();
                }
                State = 1;
            }
        }

        Thread eventThread;
        /// <summary>
        /// volatile so the poller sees the write from Stop or HardStop on another thread.
        /// </summary>
        volatile bool eventThreadShouldStop;

        /// <summary>
        /// Every 500 ms derives IsRunning from HasExited and raises IsRunningChanged on a
        /// transition; while running it also reads the console window's state into State and raises
        /// StateChanged when it differs from the last pass. All these events fire on this
        /// background thread.
        /// </summary>
        void RunEventer()
        {
            while (!eventThreadShouldStop)
            {
                try
                {
                    usingAU3 = false;
                    IsRunning = !serverProcess.HasExited;
                }
                catch (InvalidOperationException e)
                {
                    // A Process with no started process throws with a message starting "No
                    // process"; that is read as not running, and any other
                    // InvalidOperationException is rethrown out of the thread.
                    if (e.Message.StartsWith("No process"))
                        IsRunning = false;
                    else
                        throw e;
                }

                if (IsRunning != lastIsRunning)
                {
                    if (IsRunningChanged != null)
                    {
                        IsRunningChanged();
                    }
                    lastIsRunning = IsRunning;
                }

                if (IsRunning)
                {
                    try
                    {
                        if (ProcessWindowState.ProcessWindowState.IsMaximized(serverProcess.MainWindowHandle.ToInt32()))
                        {
                            State = 3;
                        }
                        else if (ProcessWindowState.ProcessWindowState.IsMinimized(serverProcess.MainWindowHandle.ToInt32()))
                        {
                            State = 2;
                        }
                        else if (ProcessWindowState.ProcessWindowState.IsVisible(serverProcess.MainWindowHandle.ToInt32()))
                        {
                            State = 1;
                        }
                        else if (ProcessWindowState.ProcessWindowState.IsEnabled(serverProcess.MainWindowHandle.ToInt32()) == false)
                        {
                            State = 0;
                        }
                        else
                        {
                            // continue skips both the StateChanged check and the 500 ms sleep, so
                            // the loop polls again at once.
                            continue;
                        }

                        // lastState starts at 0, so a hidden window seen on the first pass raises
                        // no event.
                        if (State != lastState)
                        {
                            if (StateChanged != null)
                            {
                                StateChanged();
                                
                            }
                            lastState = State;
                        }
                    }
                    catch (InvalidOperationException e)
                    {
                        if (e.Message.StartsWith("No process"))
                            IsRunning = false;
                        else
                            throw e;
                    }
                }

                System.Threading.Thread.Sleep(500);
            }
        }
    }
}
