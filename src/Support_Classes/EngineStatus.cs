namespace TorveDor.Support_Classes
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;

    /// <summary>
    /// The engine's state. The engine moves between states, and the main window sets the requests.
    /// </summary>
    public static class EngineState
    {
        public static string State = "Initialized";
    }

    /// <summary>
    /// The messages that the main window's log list shows.
    /// </summary>
    public static class Log
    {
        public enum LogSeverityLevel
        {
            Minor,
            Warning
        }

        public static ObservableCollection<string> Messages = new ObservableCollection<string>();

        public static void NewMessage(LogSeverityLevel level, string message)
        {
            var line = string.Format("{0:T} {1}: {2}", DateTime.Now, level, message);
            // BeginInvoke, because the main window waits for the engine while it closes.
            Application.Current.Dispatcher.BeginInvoke((Action)(() => Messages.Add(line)));
        }
    }

    public static class UpdateFramesPerSecond
    {
        public static void UpdateFps(int framesRendered, int framesSent)
        {
            var text = string.Format(StringDB.GetMessage("mainFramesPerSecond"), framesRendered, framesSent);
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                var window = Application.Current.MainWindow as MainWindow;
                if (window != null)
                {
                    window.framesPerSecondText.Text = text;
                }
            }));
        }
    }
}
