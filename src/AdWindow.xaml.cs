/*
 * Shows an advertisement image in a window and records whether the user asked not to see it again.
 * The constructor sizes the image's Viewbox. If it gets two real dimensions it uses them. If
 * either is NaN, it caps the Viewbox at two thirds of the primary screen's working area in
 * device-independent units. Clicking the image opens the action target and then closes the window.
 * On closing, the checkbox state is copied into IgnoreAd so the caller can read it afterwards.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Diagnostics;
using ZaltefenWPFObjects;

namespace AirParrot3
{
    /// <summary>
    /// Interaction logic for AdWindow.xaml.
    /// </summary>
    public partial class AdWindow : Window
    {
        private string ActionURL;

        public string ImageURL;

        public bool IgnoreAd;

        public AdWindow(string imageURL, double imageHeight, double imageWidth, string actionURL, string title)
        {
            ImageURL = imageURL;
            ActionURL = actionURL;

            // This must run before Title and the named elements AdImageViewbox and AdImage are
            // touched, because they are created here; setting Title afterwards overrides any title
            // given in XAML.
            InitializeComponent();

            if (!String.IsNullOrEmpty(title))
                Title = title;

            if (Double.IsNaN(imageHeight) || Double.IsNaN(imageWidth))
            {
                ZaltefenCommonLogger.WriteLine("[UX] [ADS] [ADWND] Width and height set automatically");

                // A temporary HwndSource placed one pixel inside the working area gives a
                // transform for that monitor's DPI. Example: 1920x1040 pixels at 150% scaling
                // become 1280x693.33 units, so the caps are about 853.8 by 462.5. The source is
                // disposed at once because only the transform is needed.
                System.Drawing.Rectangle screenResolution = MainWindow.PrimaryScreenWorkingArea;
                HwndSourceParameters sourceParams = new HwndSourceParameters();
                sourceParams.SetPosition(screenResolution.X + 1, screenResolution.Y + 1);
                HwndSource hwndSource = new HwndSource(sourceParams);
                Point dpiAdjusted = hwndSource.CompositionTarget.TransformFromDevice.Transform(new Point(screenResolution.Width, screenResolution.Height));
                hwndSource.Dispose();

                AdImageViewbox.MaxHeight = dpiAdjusted.Y * 0.667;
                AdImageViewbox.MaxWidth = dpiAdjusted.X * 0.667;
            }
            else
            {
                AdImageViewbox.Height = imageHeight;
                AdImageViewbox.Width = imageWidth;
            }

            AdImage.Source = ZaltefenImageTools.GetImageFromUrl(imageURL);
        }

        private void AdImageGrid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Disabling the window blocks repeated clicks while the target is being started and
            // the close is still queued.
            IsEnabled = false;
            ZaltefenCommonLogger.WriteLine("[UX] [ADS] [ADWND] User clicked image");
            Process.Start(ActionURL);
            // Close is queued at Background priority, so it runs after this mouse handler has
            // returned.
            Application.Current.Dispatcher.BeginInvoke(
            DispatcherPriority.Background,
            new Action(() =>
            {
                Close();
            }));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ZaltefenCommonLogger.WriteLine("[UX] [ADS] [ADWND] Window closing");
            // IsChecked is a nullable bool, so a null (indeterminate) state counts as not checked.
            if (DontShowAgainCheckbox.IsChecked == true)
            {
                IgnoreAd = true;
                ZaltefenCommonLogger.WriteLine("[UX] [ADS] [ADWND] Set to not show again");
            }
        }
    }
}
