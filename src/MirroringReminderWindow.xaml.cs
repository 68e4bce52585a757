/*
 * Reminds the user that mirroring is still running and counts down 60 seconds, updating the prompt
 * each tick. The user can continue, which just closes the window, or stop mirroring. Reaching the
 * end of the countdown stops mirroring automatically: it disconnects all devices, clears
 * IsConnected on the selected source and closes. AirParrotNativeInstance must be set before the
 * window loads, or it closes at once. The window's last position and size are kept in a static
 * Bounds.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using AirParrotNative;
using ZaltefenWPFObjects;

namespace AirParrot3
{
    /// <summary>
    /// Interaction logic for MirroringReminderWindow.xaml
    /// </summary>
    public partial class MirroringReminderWindow : Window
    {
        #region Properties
        public AirParrotNative.AirParrotNative AirParrotNativeInstance;
        /// <summary>
        /// Static, so it keeps the most recent location and size of any reminder window after that
        /// window closes.
        /// </summary>
        public static Rect Bounds;
        #endregion


        #region Countdown Private p/fs
        private const int MAXCOUNTDOWNCOUNT = 60;
        private DispatcherTimer CountdownTimer;
        private int CountdownCount;
        #endregion


        #region Constructor
        public MirroringReminderWindow()
        {
            InitializeComponent();
            SetupCountdownTimer();
        }
        #endregion


        #region Window Events
        private void MirroringReminderWindow_Closed(object sender, EventArgs e)
        {
            // Stopping the DispatcherTimer here keeps Tick from firing after the window has
            // closed.
            CountdownTimer.Stop();
            CountdownCount = 0;
        }

        private void MirroringReminderWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (AirParrotNativeInstance == null)
            {
                this.Close();
                return;
            }

            CountdownTimer.Start();
        }

        private void MirroringReminderWindow_LocationChanged(object sender, EventArgs e)
        {
            Bounds = new Rect(this.Left, this.Top, this.Width, this.Height);
        }

        private void MirroringReminderWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Bounds = new Rect(this.Left, this.Top, this.Width, this.Height);
        }
        #endregion


        #region Button Events
        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            CountdownCount = 0;
            this.Close();
        }

        private void StopMirroringButton_Click(object sender, RoutedEventArgs e)
        {
            StopMirroring();
        }
        #endregion


        #region Countdown Timer
        private void CountdownTimer_Tick(object sender, EventArgs e)
        {
            // The first tick comes one second after Start and shows 60 seconds, then the count
            // rises to 1. The 60th tick shows "1 second." The 61st tick finds the count at 60 and
            // disconnects.
            if (CountdownCount == MAXCOUNTDOWNCOUNT)
            {
                StopMirroring();
                return;
            }

            int countdownLeft = MAXCOUNTDOWNCOUNT - CountdownCount;
            string promptMessage = "AirParrot 3 is still mirroring";
            promptMessage += ".  Would you like to continue mirroring?  Mirroring will automatically disconnect in ";
            promptMessage += countdownLeft.ToString() + " ";
            if (countdownLeft > 1)
                promptMessage += "seconds.";
            else
                promptMessage += "second.";
            PromptText.Text = promptMessage;

            CountdownCount++;
        }

        private void SetupCountdownTimer()
        {
            CountdownTimer = new DispatcherTimer();
            CountdownTimer.Interval = new TimeSpan(0, 0, 1);
            CountdownTimer.Tick += CountdownTimer_Tick;
        }
        #endregion


        #region Other Private Methods
        private void StopMirroring()
        {
            CountdownTimer.Stop();
            CountdownCount = 0;
            AirParrotNativeInstance.DisconnectFromAllDevices();
            AirParrotSourceListItem.SelectedSource.IsConnected = false;
            this.Close();
        }
        #endregion
    }
}
