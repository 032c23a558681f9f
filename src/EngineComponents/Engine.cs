/*
 * Lighting engine: a state-machine loop that runs inside the Engine constructor renders frames
 * from the shared Layers.Collection, and a separate task pushes the latest frame to the keyboard
 * and mouse. Each layer goes through its mask and colour effects. CombineLayers then flattens all
 * layers over black into one Layer, and GenerateFrame maps that layer onto a 149-slot KeyData
 * array held in the static RenderedKeys. SendFrameToDevices_Loop reads that reference at its own
 * rate, so the two loops share it without locks. The settings classes carry effect defaults, and
 * the pixel classes compute time-based fades.
 */
namespace TorveDor.EngineComponents
{
    using MaskEffects;
    using ColorEffects;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media;
    using System.Threading;
    using System.Collections.ObjectModel;
    using System;
    using TorveDor.Support_Classes;

    /// <summary>
    /// Parameters for the random-lights effect: the start and end colours are each either fixed or
    /// drawn between a Low and a High colour, chosen by the Type string.
    /// </summary>
    public class RandomLightsSettings
    {
        //settings
        public string StartType;
        public Color StartColor;
        public Color StartColor_Random_Low;
        public Color StartColor_Random_High;
        public string EndType;
        public Color EndColor;
        public Color EndColor_Random_Low;
        public Color EndColor_Random_High;
        public int SolidTime;
        public int FadeTime;


        public RandomLightsSettings()
        {
            StartType = "effectRandomLightsRandom";
            StartColor = Color.FromArgb(255, 255, 255, 255);
            StartColor_Random_Low = Color.FromArgb(255, 0, 0, 0);
            StartColor_Random_High = Color.FromArgb(255, 255, 255, 255);
            EndType = "effectRandomLightsDefined";
            // The default end colour has alpha 0, so a light ends fully transparent rather than
            // black-opaque.
            EndColor = Color.FromArgb(0, 0, 0, 0);
            EndColor_Random_Low = Color.FromArgb(255, 0, 0, 0);
            EndColor_Random_High = Color.FromArgb(255, 255, 255, 255);
            SolidTime = 1000;
            FadeTime = 500;
        }
        /// <summary>
        /// MemberwiseClone yields an independent copy here, because every field is an int, a Color
        /// struct or an immutable string; editing the copy never changes the original.
        /// </summary>
        public RandomLightsSettings ShallowCopy()
        {
            return (RandomLightsSettings)this.MemberwiseClone();
        }

    }

    public class SwipeSettings
    {
        public string Style;
        public int Time;
        public int EdgeFade;
        public double Width;

        public SwipeSettings()
        {
            Style = "directionBounce";
            Time = 2000;
            EdgeFade = 4;
            Width = 2;
        }

        /// <summary>
        /// This is an independent copy for the same reason as RandomLightsSettings.ShallowCopy: all
        /// fields are values or strings.
        /// </summary>
        public SwipeSettings ShallowCopy()
        {
            return (SwipeSettings)this.MemberwiseClone();
        }
    }

    public class CpuUsageSettings
    {
        public string Style;
        public string BarDirection;
        public string GraphDirection;

        public CpuUsageSettings()
        {
            Style = "cpuStyleBar";
            BarDirection = "directionRight";
            GraphDirection = "directionLeft";
        }

        public CpuUsageSettings ShallowCopy()
        {
            return (CpuUsageSettings)this.MemberwiseClone();
        }
    }

    public class ReactiveSettings
    {
        public int SolidTime;
        public int FadeTime;

        public ReactiveSettings()
        {
            SolidTime = 2000;
            FadeTime = 1000;
        }

        public ReactiveSettings ShallowCopy()
        {
            return (ReactiveSettings)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Brightness fades linearly from 255 to 0 over msFadeTime after the last SetNew; a pixel never
    /// set returns 0, because setTime is still default(DateTime).
    /// </summary>
    public class SpectroPixel
    {
        private DateTime setTime;

        public void SetNew()
        {
            setTime = DateTime.Now;
        }

        public byte GetLum(int msFadeTime)
        {
            if (setTime != default(DateTime))
            {
                var deltaT = DateTime.Now - setTime;
                // Example: with a 500 ms fade and 125 ms elapsed, k = 1 - 125/500 = 0.75, and the
                // result is 191 (191.25 truncated). Clamping keeps k in 0..1, so the byte cast
                // cannot wrap once the fade is over.
                var k = 1 - deltaT.TotalMilliseconds / msFadeTime;
                if (k > 1) k = 1; if (k < 0) k = 0;
                return (byte)(255 * k);
            }
            else
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Keeps one decaying intensity. SetNew only restarts the fade when the new value beats the
    /// current decayed value, so weaker hits during a fade are ignored. GetLum writes the decayed
    /// value back into Intensity, which is what SetNew compares against, so it must be called
    /// regularly. Intensity is expected in 0..1 so that Intensity*255 fits a byte.
    /// </summary>
    public class SpectroMouseLight
    {
        private DateTime SetTime;
        private double Intensity;
        private double SetIntensity;

        public void SetNew(double intensity)
        {
            if (intensity > Intensity)
            {
                Intensity = intensity;
                SetIntensity = intensity;
                SetTime = DateTime.Now;
            }
        }

        public byte GetLum(int msFadeTime)
        {
            var deltaT = DateTime.Now - SetTime;
            var k = 1 - deltaT.TotalMilliseconds / msFadeTime;
            if (k > 1) k = 1; if (k < 0) k = 0;
            // Example: SetNew(0.8) and then a 1000 ms fade; at 500 ms, k = 0.5, Intensity becomes
            // 0.4 and the result is 102. A following SetNew(0.5) restarts the fade, while
            // SetNew(0.3) is ignored.
            Intensity = SetIntensity * k;
            return (byte)(Intensity * 255);
        }
    }

    /// <summary>
    /// Holds full brightness for msSolidTime after SetNew, then fades linearly to 0 over
    /// msFadeTime; before any SetNew it returns 0.
    /// </summary>
    public class ReactivePixel
    {
        private DateTime setTime;

        public void SetNew()
        {
            setTime = DateTime.Now;
        }

        public byte GetLum(int msSolidTime, int msFadeTime)
        {
            if (setTime != default(DateTime))
            {
                byte lum;
                var deltaT = DateTime.Now - setTime;
                if (deltaT.TotalMilliseconds < msSolidTime)
                    lum = 255;
                else if (deltaT.TotalMilliseconds < msSolidTime + msFadeTime)
                {
                    // Example: with solid 2000 and fade 1000, 2250 ms elapsed gives k = 1 -
                    // 250/1000 = 0.75 and lum 191; from 3000 ms on, lum is 0.
                    var k = 1 - ((deltaT.TotalMilliseconds - msSolidTime) / msFadeTime);
                    if (k > 1) k = 1; if (k < 0) k = 0;
                    lum = (byte)(255 * k);
                }
                else
                    lum = 0;

                return lum;
            }
            else
            {
                return 0;
            }
        }

    }

    /// <summary>
    /// Five mouse lights handled in two stages, as a layer is: Mask holds the luminosity of each
    /// light and Canvas holds its colour, and Colorize merges them into Rendered, which GetLight
    /// reads. SetLight writes Rendered directly and skips the mask; CombineLayers uses it to store
    /// blended results.
    /// </summary>
    public class MouseClass
    {
        private byte[] Mask;
        public Color[] Canvas;
        private Color[] Rendered;

        public MouseClass()
        {
            Mask = new byte[5];
            Canvas = new Color[5];
            Rendered = new Color[5];
        }

        /// <summary>
        /// This commits the colour to the mouse.
        /// </summary>
        /// <param name="color"></param>
        public bool SetLight(int k, Color color)
        {
            // Indices outside 0..4 are rejected with false rather than throwing; AddLight,
            // ColorLight and SetBoth follow the same rule.
            if (k < 0 || k >= 5)
            {
                return false;
            }
            Rendered[k] = color;
            return true;
        }

        /// <summary>
        /// Adds a luminosity addition (for example, mouse light, or reactive affordance) to the light in this mask.
        /// </summary>
        /// <param name="k"></param>
        /// <param name="lum"></param>
        public bool AddLight(int k, byte lum)
        {
            if (k < 0 || k >= 5)
            {
                return false;
            }
            Mask[k] = lum;
            return true;
        }

        public bool AddAll(byte lum)
        {
            for (int k = 0; k < 5; k++)
            {
                Mask[k] = lum;
            }
            return true;
        }

        public bool ColorLight(int k, Color color)
        {
            if (k < 0 || k >= 5)
            {
                return false;
            }
            Canvas[k] = color;
            return true;
        }

        public bool ColorAll(Color color)
        {
            for (int k = 0; k < 5; k++)
            {
                Canvas[k] = color;
            }
            return true;
        }

        public bool SetBoth(int k, Color color)
        {
            if (k < 0 || k >= 5)
            {
                return false;
            }
            Mask[k] = color.A;                // This is a fudge. It allows users of SetBoth to support mouse colours, even though the rest of the engine doesn't.
            // Alpha is forced to 255 so that Colorize takes transparency from Mask alone; a colour
            // with A = 128 yields mask 128 and an opaque canvas, and it renders at roughly alpha
            // 128.
            Canvas[k] = Color.FromArgb(255, color.R, color.G, color.B);
            return true;
        }

        /// <summary>
        /// Unlike the setters, this has no range check: k outside 0..4 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public Color GetLight(int k)
        {
            return Rendered[k];
        }

        public void Colorize()
        {
            for (int k = 0; k < 5; k++)
            {
                // Canvas alpha is scaled by mask/255: mask 255 keeps it, mask 0 gives alpha 0, and
                // values in between scale it proportionally with truncation. RGB stays unscaled,
                // so dimming takes effect when CombineColors blends by alpha.
                var p = (double)Mask[k] / 255;
                Rendered[k] = Color.FromArgb((byte)(p * Canvas[k].A), Canvas[k].R, Canvas[k].G, Canvas[k].B);
            }
        }
    }

    public class Engine
    {
        private DeviceHandler deviceHandler = new DeviceHandler();
        private DeviceOutput deviceOutput = new DeviceOutput();
        /// <summary>
        /// This timer fires framesRenderedTimer_Tick every 1000 ms, starting after 1000 ms, so the
        /// counters turn into per-second rates. The initialiser can use tcb and autoEvent because
        /// static fields are set before any instance exists.
        /// </summary>
        private System.Threading.Timer framesRenderedTimer = new System.Threading.Timer(tcb, autoEvent, 1000, 1000);
        private Task audioCaptureTask;
        /// <summary>
        /// StopOutput sets this, and SendFrameToDevices_Loop checks it before each frame, so output
        /// ends after the frame in progress.
        /// </summary>
        private bool deviceOutputTaskStopRequested = false;

        /// <summary>
        /// RenderedKeys holds the latest frame. GenerateFrame fills a new array completely before
        /// assigning it, so the output loop never reads a half-built frame.
        /// </summary>
        private static KeyData[] RenderedKeys;
        private static AutoResetEvent autoEvent = new AutoResetEvent(false);
        private static TimerCallback tcb = new TimerCallback(framesRenderedTimer_Tick);

        // stats
        private static int framesRendered = 0;
        private static int framesSent = 0;

        // The two Tasks should be declared here, so the Output() method can tell if they're finished or not.
        private Task deviceOutputTask;
        private static Task keyboardOutputTask;
        private static Task mouseOutputTask;

        private static RawInputHandler rawInputHandler = new RawInputHandler();



        /// <summary>
        /// The constructor is the engine's main loop and does not return until a RequestStop is
        /// handled, so it ties up the thread that creates the Engine. Other code drives it by
        /// writing EngineState.State. The Request states act as commands that run once and move to
        /// a resting state, and the busy states (WaitingForStart and the like) are only idled on
        /// with a 100 ms sleep.
        /// </summary>
        public Engine()
        {
            rawInputHandler.BuildDictionary();


            while (true)
            {
                var frameStartTime = DateTime.Now;


                switch (EngineState.State)
                {
                    default:
                        {
                            // Wait a second and hope the engine is in a different state
                            Log.NewMessage(Log.LogSeverityLevel.Warning, string.Format(StringDB.GetLog("logWarnUnknownEngineState"), EngineState.State));
                            Thread.Sleep(1000);
                            break;
                        }
                    case "Running":
                        {
                            // This is checked on every pass, so a lost keyboard or a cleared
                            // layout moves the engine to NoDevices before GenerateFrame can
                            // dereference a null Keyboard.
                            if (SelectedDevices.Keyboard == null || SelectedDevices.KeyboardLayout == "None")
                            {
                                // If there's no keyboard, or no keyboard profile, we can't do anything.
                                EngineState.State = "NoDevices";
                            }
                            else if (GenerateFrame())
                            {
                                framesRendered++;
                            }
                            break;
                        }
                    case "RequestStart":
                        {
                            // WaitingForStart is set before Start so readers see the engine busy
                            // during the device scan; Running follows only after Start returns.
                            EngineState.State = "WaitingForStart";
                            Start();
                            EngineState.State = "Running";
                            break;
                        }
                    case "RequestRestart":
                        {
                            break;
                        }
                    case "RequestPause":
                        {
                            EngineState.State = "Paused";
                            Log.NewMessage(Log.LogSeverityLevel.Minor, StringDB.GetLog("logEnginePausing"));
                            break;
                        }
                    case "RequestUnpause":
                        {
                            EngineState.State = "Running";
                            Log.NewMessage(Log.LogSeverityLevel.Minor, StringDB.GetLog("logEngineUnpausing"));
                            break;
                        }
                    case "RequestStop":
                        {
                            // Output stops before Stop, so the output task no longer writes frames
                            // while the lighting is restored on the devices.
                            EngineState.State = "WaitingForStop";
                            StopOutput();
                            Stop();
                            EngineState.State = "Stopped";
                            return; // The function returns here, ending the main loop of the Engine
                        }
                    case "ScanForDevices":
                        {
                            EngineState.State = "ScanningForDevices";
                            deviceHandler.FindAllDevices();
                            EngineState.State = "Running";
                            break;
                        }
                    case "RequestChangeAudioDevice":
                        {
                            EngineState.State = "ChangeAudioDeviceInProgress";
                            RestartAudioCapture();
                            EngineState.State = "Running";
                            break;
                        }
                    case "RequestChangeElmetecDevice":
                        {
                            // This re-reads the selection and reinitialises only the keyboard. The
                            // state returns to Running even without a keyboard, and the Running
                            // case then switches to NoDevices.
                            deviceHandler.GetSelectedDevices();
                            if (SelectedDevices.Keyboard != null)
                            {
                                deviceHandler.InitializeKeyboard(ref SelectedDevices.Keyboard);
                            }
                            EngineState.State = "Running";
                            break;
                        }
                    case "NoDevices":
                        {
                            // Nothing in this loop leaves NoDevices; another writer of
                            // EngineState.State has to issue a request.
                            Thread.Sleep(1000);
                            // Nothing to do here, as we have no devices to talk to.
                            break;
                        }
                    case "Initialized":
                        {
                            // The engine is as it was when it was last initialized.
                            Thread.Sleep(100);
                            break;
                        }
                    case "WaitingForStart":
                        {
                            // We're in the middle of starting up.
                            Thread.Sleep(100);
                            break;
                        }
                    case "WaitingForStop":
                        {
                            // We're in the middle of shutting down.
                            Thread.Sleep(100);
                            break;
                        }
                    case "ScanningForDevices":
                        {
                            // Someone asked to find all devices, so we're finding all devices.
                            Thread.Sleep(100);
                            break;
                        }
                    case "Paused":
                        {
                            // Someone asked to pause, so we're sitting around paused.
                            Thread.Sleep(100);
                            break;
                        }
                    case "ChangeAudioDeviceInProgress":
                        {
                            // In the middle of an engine restart due to a new change audio device.
                            Thread.Sleep(100);
                            break;
                        }
                }
                TimeSpan ts = DateTime.Now - frameStartTime;

                // The Time to sleep is 1000 ms / FPS - Render Time
                var waitTime = ((1000 / Helpers.DesiredRenderFps) - ts.TotalMilliseconds);
                if (waitTime < 0) waitTime = 0;
                if (waitTime != 0)
                {
                    Thread.Sleep((int)waitTime);
                }
            }
        }

        /// <summary>
        /// Prepares the Engine to go into "Running" state.
        /// </summary>
        private void Start()
        {
            Log.NewMessage(Log.LogSeverityLevel.Minor, StringDB.GetLog("logEngineStarting"));
            deviceHandler.FindAllDevices();
            deviceHandler.GetSelectedDevices();
            deviceHandler.InitializeKeyboard(ref SelectedDevices.Keyboard);
            StartAudioCapture();
            StartOutput();
            Application.Current.Dispatcher.Invoke(() => {
                Support_Classes.Profiles.Load(Support_Classes.Profiles.ProfilesDirectory, Properties.Settings.Default.LastUsedProfile);
            });
            Log.NewMessage(Log.LogSeverityLevel.Minor, StringDB.GetLog("logEngineStarted"));
        }

        /// <summary>
        /// This method shuts down the Engine and exits
        /// </summary>
        private void Stop()
        {
            Log.NewMessage(Log.LogSeverityLevel.Minor, StringDB.GetLog("logEngineStopping"));
            if (Properties.Settings.Default.OptRestoreLightingOnExit)
            {
                // Allow some time for the rendering of frames to stop
                System.Threading.Thread.Sleep(50);
                Log.NewMessage(Log.LogSeverityLevel.Minor, StringDB.GetLog("logEngineRestoringLighting"));
                // The null checks skip restoring any device that was never selected.
                if (SelectedDevices.Keyboard != null)
                {
                    deviceOutput.RestoreKeyboard(SelectedDevices.Keyboard.Pointer);
                }
                if (SelectedDevices.Mouse != null)
                {
                    deviceOutput.RestoreMouse(SelectedDevices.Mouse.Pointer);
                }
            }
            Log.NewMessage(Log.LogSeverityLevel.Minor, StringDB.GetLog("logEngineStoppingAudioCapture"));
            AudioCapture.Stop();
            Log.NewMessage(Log.LogSeverityLevel.Minor, StringDB.GetLog("logEngineStopped"));
        }

        /// <summary>
        /// This method generates a single frame to be sent to devices.
        /// </summary>
        private bool GenerateFrame()
        {
            int i, j;



            if (Layers.Collection.Count == 0)
            {
                return false;
            }

            // Go through every layer and figure out the colour of every key.
            Layer layer = null;
            for (int k = 0; k < Layers.Collection.Count; k++)
            {
                layer = Layers.Collection[k];
                // Each layer goes by ref to the mask effect and then the colour effect, in that
                // order, before its keys and mouse are colorized.
                MaskEffects.Effect.Render(ref layer);
                ColorEffects.Effect.Render(ref layer);
                layer.Colorize();
                layer.Mouse.Colorize();
            }

            // Combines all layers of colour, on top of each other. They're then combined, on top of black. 
            var thisFrame = CombineLayers(ref Layers.Collection);

            // Go through every key and find its colour in the thisFrame.
            var keys = new KeyData[149];
            // Slots 0 to 143 take keyboard LEDs, and slots 144 to 148 take the five mouse lights.
            for (int k = 0; k < 149; k++)
            {
                keys[k] = new KeyData();
            }

            // This walks the combined grid column by column. LedMatrix is indexed [row, column],
            // so j (y) comes first, and map values outside 0..143 mark positions with no key,
            // which are skipped.
            for (i = 0; i < thisFrame.Width; i++)
            {
                for (j = 0; j < thisFrame.Height; j++)
                {
                    var k = SelectedDevices.Keyboard.Map.LedMatrix[j, i];

                    if (k < 144 && k >= 0)
                    {
                        var color = Color.FromArgb(thisFrame.GetPixel(i, j).A, thisFrame.GetPixel(i, j).R, thisFrame.GetPixel(i, j).G, thisFrame.GetPixel(i, j).B);
                        keys[k].KeyColor = color;
                    }
                }
            }
            // These are the mouse colours already blended by CombineLayers and stored through
            // SetLight.
            keys[144].KeyColor = thisFrame.Mouse.GetLight(0);
            keys[145].KeyColor = thisFrame.Mouse.GetLight(1);
            keys[146].KeyColor = thisFrame.Mouse.GetLight(2);
            keys[147].KeyColor = thisFrame.Mouse.GetLight(3);
            keys[148].KeyColor = thisFrame.Mouse.GetLight(4);

            // Check for unset colours and set them to black
            for (int k = 0; k < 149; k++)
            {
                if (keys[k].KeyColor == default(Color))
                {
                    keys[k].KeyColor = Color.FromArgb(0, 0, 0, 0);
                }
            }

            // Publishing is a single reference swap made after the array is complete.
            RenderedKeys = keys;

            return true;
        }

        /// <summary>
        /// Flattens back to front. The loop starts one past the last index with a virtual opaque
        /// black layer, then blends each layer from the last down to index 0 over the result so
        /// far, so index 0 ends up on top. Example with two layers: pass 2 fills black, pass 1
        /// blends over black, and pass 0 blends over that. The grid size comes from the selected
        /// keyboard, so every layer must cover that width and height.
        /// </summary>
        private Layer CombineLayers(ref ObservableCollection<Layer> Layers)
        {
            var combinedLayer = new Layer("renderedLayer", "renderedLayer");
            for (int layerID = Layers.Count; layerID >= 0; layerID--)
            {
                for (int x = 0; x < SelectedDevices.Keyboard.Width; x++)
                {
                    for (int y = 0; y < SelectedDevices.Keyboard.Height; y++)
                    {
                        Color color;
                        // Do this for the last virtual layer - A black layer.
                        if (layerID < Layers.Count)
                        {
                            color = (CombineColors(Layers[layerID].GetPixel(x, y), combinedLayer.GetPixel(x, y)));
                        }
                        else
                        {
                            color = Color.FromArgb(255, 0, 0, 0);
                        }
                        combinedLayer.SetPixel(x, y, color);
                    }
                }

                for (int k = 0; k < 5; k++)
                {
                    Color color;
                    if(layerID < Layers.Count)
                    {
                        color = CombineColors(Layers[layerID].Mouse.GetLight(k), combinedLayer.Mouse.GetLight(k));
                    }
                    else
                    {
                        color = Color.FromArgb(255, 0, 0, 0);
                    }
                    // SetLight writes Rendered directly, so the blended mouse colours are final
                    // and GetLight reads them with no further Colorize.
                    combinedLayer.Mouse.SetLight(k, color);
                }
            }
            return combinedLayer;
        }

        /// <summary>
        /// Blends c1 over c2 using only c1's alpha, and the result is always opaque. Example: c1
        /// with A = 128 and R = 200 over c2 with R = 0 gives p ≈ 0.498 and r = 200 - 200*0.498 ≈
        /// 100.4, truncated to 100. Because p stays in 0..1, each channel lies between the two
        /// inputs and fits a byte; A = 255 shows c1 alone and A = 0 shows c2.
        /// </summary>
        private Color CombineColors(Color c1, Color c2)
        {
            var p = 1 - ((double)c1.A / 255);
            var r = (byte)(c1.R - ((c1.R - c2.R) * p));
            var g = (byte)(c1.G - ((c1.G - c2.G) * p));
            var b = (byte)(c1.B - ((c1.B - c2.B) * p));

            return Color.FromRgb(r, g, b);
        }

        /// <summary>
        /// Starts a Task that sends frames to devices until the device output is stopped.
        /// </summary>
        private void StartOutput()
        {
            Log.NewMessage(Log.LogSeverityLevel.Minor, StringDB.GetLog("logEngineStartingOutput"));
            deviceOutputTask = new Task(SendFrameToDevices_Loop);
            deviceOutputTask.Start();
        }

        /// <summary>
        /// Requests the deviceOutputTask to stop and waits for it to finish.
        /// </summary>
        private void StopOutput()
        {
            Log.NewMessage(Log.LogSeverityLevel.Minor, StringDB.GetLog("logEngineStoppingOutput"));
            // Wait blocks the engine thread until the loop sees the flag, which is at most one
            // output frame plus the device update time.
            deviceOutputTaskStopRequested = true;
            deviceOutputTask.Wait();
        }

        /// <summary>
        /// Sends frames to Devices with timing ensured.
        /// </summary>
        private void SendFrameToDevices_Loop()
        {
            while (!deviceOutputTaskStopRequested)
            {
                var frameStartTime = DateTime.Now;

                if (RenderedKeys != null)
                {

                    if (SelectedDevices.Keyboard?.Pointer != null)
                    {
                        // Opt16MColours picks the keyboard update path; the mouse uses one path
                        // either way.
                        if (Properties.Settings.Default.Opt16MColours == true)
                        {
                            deviceOutput.UpdateKeyboard16M(SelectedDevices.Keyboard.Pointer, RenderedKeys);
                        }
                        else
                        {
                            deviceOutput.UpdateKeyboard(SelectedDevices.Keyboard.Pointer, RenderedKeys);
                        }
                    }
                    if (SelectedDevices.Mouse?.Pointer != null)
                    {
                        deviceOutput.UpdateMouse(SelectedDevices.Mouse.Pointer, RenderedKeys);
                    }
                    framesSent++;
                }

                TimeSpan ts = DateTime.Now - frameStartTime;

                // The Time to sleep is 1000 ms / FPS - Render Time
                var waitTime = ((1000 / Helpers.DesiredOutputFps) - ts.TotalMilliseconds);
                if (waitTime < 0) waitTime = 0;
                if (waitTime != 0)
                {
                    Thread.Sleep((int)waitTime);
                }
            }
        }

        /// <summary>
        /// One-shot sender that refuses while the previous keyboard task is still running. It
        /// copies the array so that a later swap of RenderedKeys cannot change what the tasks send,
        /// then starts the keyboard and mouse updates as parallel tasks.
        /// </summary>
        private bool SendFrameToDevices()
        {
            // This makes sure that the previous loop gets finished before this function sends another set of colour information onwards.
            if (keyboardOutputTask?.Status == TaskStatus.Running)
            {
                return false;
            }

            // Copying this saves us from some threading issues. Neat, huh?
            var toSend = new KeyData[RenderedKeys.Length];
            Array.Copy(RenderedKeys, toSend, RenderedKeys.Length);

            // Sets the stuff on the mouse first
            mouseOutputTask = new Task(() => deviceOutput.UpdateMouse(SelectedDevices.Mouse.Pointer, toSend));

            // Which method of output is it going to use?
            if (Properties.Settings.Default.Opt16MColours == true)
            {
                keyboardOutputTask = new Task(() => deviceOutput.UpdateKeyboard16M(SelectedDevices.Keyboard.Pointer, toSend));
            }
            else
            {
                keyboardOutputTask = new Task(() => deviceOutput.UpdateKeyboard(SelectedDevices.Keyboard.Pointer, toSend));
            }

            keyboardOutputTask.Start();
            mouseOutputTask.Start();

            return true;
        }
        /// <summary>
        /// Starts a Task that captures Audio until Audio Capture is stopped.
        /// </summary>
        private void StartAudioCapture()
        {
            Log.NewMessage(Log.LogSeverityLevel.Minor, StringDB.GetLog("logEngineStartingAudioCapture"));
            audioCaptureTask = new Task(() => AudioCapture.Start());
            audioCaptureTask.Start();
        }

        /// <summary>
        /// Stops audio capture, waits for the audioCaptureTask to finish
        /// and starts it again.
        /// </summary>
        private async void RestartAudioCapture()
        {
            AudioCapture.Stop();
            await audioCaptureTask;
            audioCaptureTask = new Task(() => AudioCapture.Start());
            audioCaptureTask.Start();
        }

        /// <summary>
        /// Triggered by the output frames framesRenderedTimer
        /// </summary>
        /// <param name="sender"></param>
        private static void framesRenderedTimer_Tick(object sender)
        {
            UpdateFramesPerSecond.UpdateFps(framesRendered, framesSent);
            framesRendered = 0;
            framesSent = 0;
        }


    }
}
