/*
 * Gives the main window its localised text and a list of audio devices, and runs the lighting
 * engine on a thread of its own. The window and the engine talk only through the string in
 * EngineState.State: the window writes a request, and the engine's loop reads it. Loading starts
 * the engine, and closing asks it to stop and waits for its thread before the settings are saved.
 */
namespace TorveDor
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using NAudio.CoreAudioApi;
    using EngineComponents;
    using Support_Classes;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Started in Window_Loaded and joined in Window_Closing.
        /// </summary>
        private Thread engineThread;

        public MainWindow()
        {
            InitializeComponent();
            Title = StringDB.GetMessage("mainWindowTitle");
            pauseButton.Content = StringDB.GetMessage("mainPauseButton");
            scanButton.Content = StringDB.GetMessage("mainScanButton");
            keyboardLabel.Content = StringDB.GetMessage("mainKeyboardLabel");
            mouseLabel.Content = StringDB.GetMessage("mainMouseLabel");
            layoutLabel.Content = StringDB.GetMessage("mainLayoutLabel");
            audioLabel.Content = StringDB.GetMessage("mainAudioLabel");
            opt16MColoursBox.Content = StringDB.GetMessage("mainOpt16MColours");
            optRestoreLightingBox.Content = StringDB.GetMessage("mainOptRestoreLighting");
            layersLabel.Content = StringDB.GetMessage("mainLayersLabel");
            logLabel.Content = StringDB.GetMessage("mainLogLabel");

            // The active WASAPI devices, output (captured through loopback) and input. The empty
            // choice is the default output.
            var audioDevices = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", StringDB.GetMessage("mainAudioDefault")) };
            // Each entry pairs a device ID, which is the stored value, with its friendly name,
            // which is shown.
            audioDevices.AddRange(new MMDeviceEnumerator().EnumerateAudioEndPoints(DataFlow.All, DeviceState.Active)
                .Select(d => new KeyValuePair<string, string>(d.ID, d.FriendlyName)));
            audioBox.ItemsSource = audioDevices;
            // The empty string saved by default selects the default-output entry.
            audioBox.SelectedValue = Properties.Settings.Default.AudioDevice;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The engine runs its loop in its constructor until it stops.
            engineThread = new Thread(() => new Engine());
            engineThread.Start();
            // State holds one request at a time, so a request the engine hasn't read yet is
            // replaced by the next one written.
            EngineState.State = "RequestStart";
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The engine hands the lighting back to the devices before its thread ends.
            EngineState.State = "RequestStop";
            // Join holds the UI thread until the engine's loop has ended.
            engineThread.Join();
            Properties.Settings.Default.Save();
        }

        private void pauseButton_Click(object sender, RoutedEventArgs e)
        {
            // Any state other than "Paused", including a pending "RequestPause", counts as
            // running. For example, two quick clicks before the engine reaches Paused send
            // RequestPause both times, while the label flips back to the pause text.
            var pausing = EngineState.State != "Paused";
            EngineState.State = pausing ? "RequestPause" : "RequestUnpause";
            pauseButton.Content = StringDB.GetMessage(pausing ? "mainResumeButton" : "mainPauseButton");
        }

        private void scanButton_Click(object sender, RoutedEventArgs e)
        {
            EngineState.State = "ScanForDevices";
        }

        private void DeviceChoice_Changed(object sender, SelectionChangedEventArgs e)
        {
            // The bindings have stored the choice. Before the window has loaded, the engine
            // hasn't started, and Start reads the choices itself.
            if (IsLoaded)
            {
                EngineState.State = "RequestChangeElmetecDevice";
            }
        }

        private void AudioChoice_Changed(object sender, SelectionChangedEventArgs e)
        {
            // The empty key means the default output device.
            Properties.Settings.Default.AudioDevice = (string)audioBox.SelectedValue;
            // IsLoaded is false while the constructor sets the saved choice, so no request reaches
            // the engine then.
            if (IsLoaded)
            {
                EngineState.State = "RequestChangeAudioDevice";
            }
        }
    }
}
