/*
 * Runs the trial and license window: it shows how many trial days remain, lets the user type or
 * paste a six-part license key, and routes purchases either through the Paddle SDK checkout window
 * or, when Paddle cannot be set up, to a web store opened in a separate process. Paddle is
 * configured once per process, and its events are hooked to the current window while a static
 * timer polls for the checkout window's handle. Most Paddle-related state is static, so it is
 * shared with any further TrialWindow that Paddle constructs through OverrideLicenseWindow, and
 * the constructor uses it to send such a window back to the existing one. A completed transaction
 * fills in the key and activates it by writing it to the registry settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;

using Zaltefen;

using ZaltefenWPFControls;
using ZaltefenWPFUpdater;
using ZaltefenWPFObjects;

using PaddleSDK;
using PaddleSDK.Checkout;
using PaddleSDK.Licensing;
using PaddleSDK.Product;

namespace AirParrot3
{
    public partial class TrialWindow : Window, ILicenseWindow
    {
        private const string TAG     = "TrialWindow";

        /// <summary>
        /// When false, Window_Closing cancels any close; it is cleared only while a product refresh
        /// and checkout are pending in ShowPaddlePurchaseWindow.
        /// </summary>
        private bool AllowClose      = true;

        public PaddleProduct Product { get; set; }

        /// <summary>
        /// Set when Paddle reports the "CHECKOUT.COMPLETE" page; paired with
        /// PaddleTransactionCompleted to detect a purchase whose transaction event did not arrive.
        /// </summary>
        private static bool PaddleCheckoutWasCompleted             = false;
        /// <summary>
        /// Handle of the open Paddle checkout window as found by the monitor timer, or IntPtr.Zero
        /// when none is known.
        /// </summary>
        private static IntPtr PaddleCheckoutWindowHandle           = IntPtr.Zero;
        /// <summary>
        /// True once Configure and the license window override have succeeded; reset to false if
        /// any setup step throws.
        /// </summary>
        private static bool PaddleInitialized                      = false;
        /// <summary>
        /// Created lazily on the first purchase and reused for later purchases from this window.
        /// </summary>
        private PaddleProduct AP3PaddleProduct;
        private static bool PaddleTransactionCompleted             = false;
        /// <summary>
        /// Once true, purchase clicks open the backup store page instead, and InitializePaddle
        /// returns early for this and all later windows in the process.
        /// </summary>
        private static bool PaddleUnusable                         = false;
        /// <summary>
        /// Guards the timer tick against running again while a previous tick is still inside it.
        /// </summary>
        private static bool PaddleWindowMonitorTimerStillFiring    = false;
        /// <summary>
        /// True only for the duration of ShowCheckoutWindowForProduct, so a TrialWindow constructed
        /// during that call returns from its constructor before any setup.
        /// </summary>
        private static bool PreventPaddleFromOpeningNewTrialWindow = false;
        
        /// <summary>
        /// Credentials passed to Paddle.Configure in InitializePaddle.
        /// </summary>
        private const string PADDLEAPIKEY     = "YOUR_PADDLE_API_KEY";
        private const string PADDLEVENDORID   = "YOUR_PADDLE_VENDOR_ID";
        
        /// <summary>
        /// Identifies the product both for Paddle.Configure and for PaddleProduct.CreateProduct
        /// when a purchase starts.
        /// </summary>
        private const string PADDLEWINPRODUCTID   = "YOUR_PADDLE_PRODUCT_ID";
        
        /// <summary>
        /// Shared by all windows and created once by InitializePaddle; it ticks every 100 ms while
        /// the "continue in Paddle window" panel is shown.
        /// </summary>
        private static DispatcherTimer PaddleWindowMonitorTimer;
        
        /// <summary>
        /// The six boxes joined with dashes plus a trailing NUL character, so a full key is 6×6 + 5
        /// + 1 = 42 characters; this is the value written to the registry on activation.
        /// </summary>
        private string LicenseKey;

        /// <summary>
        /// The first fully constructed window; windows built during checkout forward their work to
        /// it, and Window_Closing clears it only when that same window closes.
        /// </summary>
        private static TrialWindow TrialWindowInstance;
        
        public TrialWindow()
        {
            InitializeComponent();

            // An instance built while checkout is open never prepares itself or attaches to
            // Paddle; it only resets the existing window to the license-key page.
            if (PreventPaddleFromOpeningNewTrialWindow)
            {
                CLRLogger.W(TAG, "[UX] [TRIALWND] [PADDLE] Stopping Paddle from trying to open another trial window instance");

                if ((PaddleCheckoutWindowHandle != IntPtr.Zero) &&
                    (TrialWindowInstance != null))
                {
                    CLRLogger.W(TAG, "[UX] [TRIALWND] [PADDLE] Old trial window still open.  Go back to it.");
                    
                    // Closing the checkout window before switching panels also zeroes the handle,
                    // so the monitor timer will not report it as lost afterwards.
                    ClosePaddleCheckoutWindow();
                    TrialWindowInstance.ShowContinueInPaddleWindow(false);
                    TrialWindowInstance.ShowEnterLicenseKey(true);
                    
                    // Checkout reached its completion page without a transaction-complete event,
                    // so there is no key to fill in; the user is told it was emailed instead.
                    if (PaddleCheckoutWasCompleted && (!PaddleTransactionCompleted))
                    {
                        CLRLogger.W(TAG, "[UX] [TRIALWND] [PADDLE] Checkout was completed but transaction complete wasn't detected.  Leave checkout window open, but stop creation of new trial window.");
                        
                        // Queued at Background priority so the modal dialog opens after the
                        // constructor and the current Paddle call have returned.
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(()=>
                        {
                            MessageWindow.ShowDialog("Thank you for your purchase! A license key has been sent to your email address.", TrialWindowInstance);
                        }));
                    }
                }

                return;
            }
            else
            {
                // A configuration flag can force the web-store path, which also makes
                // InitializePaddle skip all Paddle setup.
                if (AirParrotConfigSettings.FakePaddleUnusable)
                {
                    CLRLogger.W(TAG, "[UX] [TRIALWND] [PADDLE] Flag to bypass Paddle enabled");
                    PaddleUnusable = true;
                }
            }
            
            // Order matters: the welcome panel and cleared boxes must exist before the paste
            // handler and Paddle events can change them.
            ShowEnterLicenseKey(false);
            
            PrepareTrialWindow();
            
            // Paste handling is attached only to the first box, which then spreads the pasted key
            // across all six.
            DataObject.AddPastingHandler(LicenseBoxOne, OnPaste);
            
            SetHyperlinks();
            
            InitializePaddle();
            
            // Only the first window becomes the shared instance; later fully built windows leave
            // it pointing at the original.
            if (TrialWindowInstance == null)
            {
                TrialWindowInstance = this;
            }
        }

        #region UI Events
        
        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            CLRLogger.I(TAG, "[UX] [TRIALWND] User clicked activate button");
            
            // Disables the other controls and the Activate button first so a second click cannot
            // start activation again.
            EnableClicks(false);
            HandleActivating();
        }

        private void HaveLicenseButton_Click(object sender, RoutedEventArgs e)
        {
            CLRLogger.I(TAG, "[UX] [TRIALWND] [HELP] User clicked help hyperlink");
            
            EnableClicks(false);
            
            // Clears the boxes and re-evaluates the trial before switching to the license-key
            // page.
            PrepareTrialWindow();
            ShowEnterLicenseKey(true);

            EnableClicks(true);
        }

        private void HelpHyperlink_Click(object sender, RoutedEventArgs e)
        {
            CLRLogger.I(TAG, "[UX] [TRIALWND] [HELP] User clicked help hyperlink");
            
            EnableClicks(false);

            MainWindow.ShowHelp();

            EnableClicks(true);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's absolute URI in a separate process and marks the event handled so
            // the hyperlink does not navigate on its own.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
        
        private void LicenseBackButton_Click(object sender, RoutedEventArgs e)
        {
            ShowEnterLicenseKey(false);
        }

        private void LicenseTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Shared by all six license boxes; each box is identified by comparing its Name with
            // the named fields.
            TextBox textBox = (TextBox)sender;

            // Six characters fill a box, so focus moves forward; from the sixth box it moves to
            // the Activate button.
            if (textBox.Text.Length == 6)
            {
                if (textBox.Name == LicenseBoxOne.Name)
                {
                    LicenseBoxTwo.Focus();
                }
                else if (textBox.Name == LicenseBoxTwo.Name)
                {
                    LicenseBoxThree.Focus();
                }
                else if (textBox.Name == LicenseBoxThree.Name)
                {
                    LicenseBoxFour.Focus();
                }
                else if (textBox.Name == LicenseBoxFour.Name)
                {
                    LicenseBoxFive.Focus();
                }
                else if (textBox.Name == LicenseBoxFive.Name)
                {
                    LicenseBoxSix.Focus();
                }
                else if (textBox.Name == LicenseBoxSix.Name)
                {
                    ActivateButton.Focus();
                }
            }
            else if (textBox.Text.Length == 0)
            {
                if (textBox.Name == LicenseBoxTwo.Name)
                {
                    LicenseBoxOne.Focus();
                    LicenseBoxOne.Select(LicenseBoxOne.Text.Length, 0);
                }
                else if (textBox.Name == LicenseBoxThree.Name)
                {
                    LicenseBoxTwo.Focus();
                    LicenseBoxTwo.Select(LicenseBoxTwo.Text.Length, 0);
                }
                else if (textBox.Name == LicenseBoxFour.Name)
                {
                    LicenseBoxThree.Focus();
                    LicenseBoxThree.Select(LicenseBoxThree.Text.Length, 0);
                }
                else if (textBox.Name == LicenseBoxFive.Name)
                {
                    LicenseBoxFour.Focus();
                    LicenseBoxFour.Select(LicenseBoxFour.Text.Length, 0);
                }
                else if (textBox.Name == LicenseBoxSix.Name)
                {
                    LicenseBoxFive.Focus();
                    LicenseBoxFive.Select(LicenseBoxFive.Text.Length, 0);
                }
            }

            // Rebuilt on every keystroke from all six boxes, so partial input gives a shorter key;
            // for example, two filled boxes give 6 + 6 + 5 dashes + 1 = 18 characters, which
            // leaves Activate disabled.
            LicenseKey = LicenseBoxOne.Text + "-" + 
                         LicenseBoxTwo.Text + "-" + 
                         LicenseBoxThree.Text + "-" + 
                         LicenseBoxFour.Text + "-" + 
                         LicenseBoxFive.Text + "-" + 
                         LicenseBoxSix.Text + "\0";

            SetFormKeyValidationState();
        }
        
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (e.SourceDataObject.GetDataPresent(DataFormats.Text, true))
            {
                // Double quotes are stripped so a key copied in quotes still splits into the right
                // parts.
                String licenseString = (e.SourceDataObject.GetData(DataFormats.Text) as string).Replace("\"", "");
                ApplyLicenseStringToControls(licenseString);
            }
        }
        
        private void Paddle_LicensingCompleteEvent(object sender, LicensingCompleteEventArgs e)
        {
            CLRLogger.I(TAG, "[UX] [TRIALWND] [PADDLE] Paddle licensing complete.");
        }

        private void Paddle_LicensingErrorEvent(object sender, LicensingErrorEventArgs e)
        {
            CLRLogger.E(TAG, "[UX] [TRIALWND] [PADDLE] Paddle licensing error: " + ZaltefenWPFExtendedFunctionality.FormatStringToOutputNulls(e.ToString()));
        }
        
        private void Paddle_LicensingStarting(object sender, LicensingStartingEventArgs e)
        {
            CLRLogger.I(TAG, "[UX] [TRIALWND] [PADDLE] Paddle licensing starting.");
        }

        private void Paddle_PageSubmitted(object sender, PageSubmittedEventArgs e)
        {
            // A null argument is ignored so the page-name check below cannot throw.
            if (e == null)
            {
                return;
            }

            CLRLogger.D(TAG, "[UX] [TRIALWND] [PADDLE] Page submitted: " + ZaltefenWPFExtendedFunctionality.FormatStringToOutputNulls(e.PageName));

            // The page name is compared after ToUpper, so any casing of "checkout.complete"
            // counts.
            if (!string.IsNullOrWhiteSpace(e.PageName) && e.PageName.ToUpper() == "CHECKOUT.COMPLETE")
            {
                CLRLogger.I(TAG, "[UX] [TRIALWND] [PADDLE] Checkout complete detected.");
                PaddleCheckoutWasCompleted = true;
            }
        }

        private void Paddle_RecoveryCompleteEvent(object sender, LicensingRecoveryCompleteEventArgs e)
        {
            CLRLogger.I(TAG, "[UX] [TRIALWND] [PADDLE] Recovery complete");
        }

        private void Paddle_RecoveryErrorEvent(object sender, LicensingRecoveryErrorEventArgs e)
        {
            CLRLogger.E(TAG, "[UX] [TRIALWND] [PADDLE] Paddle recovery error: " + ZaltefenWPFExtendedFunctionality.FormatStringToOutputNulls(e.Message));
        }
        
        private void Paddle_TransactionBeginEvent(object sender, TransactionBeginEventArgs e)
        {
            CLRLogger.I(TAG, "[UX] [TRIALWND] [PADDLE] Paddle transaction beginning.");
        }
        
        private void Paddle_TransactionCompleteEvent(object sender, TransactionCompleteEventArgs e)
        {
            CLRLogger.I(TAG, "[UX] [TRIALWND] [PADDLE] Transaction complete");

            // Set before anything else so the constructor's early-return path knows a key arrived
            // and does not show the emailed-key message.
            PaddleTransactionCompleted = true;

            //Checkout window should have closed itself at this point.
            ClosePaddleCheckoutWindow();
            ShowContinueInPaddleWindow(false);

            // With no arguments or no license code the key cannot be filled in, so the user is
            // told to check email and the window stays on its current page.
            if (e == null)
            {
                CLRLogger.E(TAG, "[UX] [TRIALWND] [PADDLE] Transaction complete, but didn't get any transaction completed args.");
                
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(()=>
                {
                    MessageWindow.ShowDialog("Thank you for your purchase! A license key has been sent to your email address.", TrialWindowInstance);
                }));
                
                return;
            }
            
            string licenseKeyToSet = e.LicenseCode;
            
            if (string.IsNullOrWhiteSpace(licenseKeyToSet))
            {
                CLRLogger.E(TAG, "[UX] [TRIALWND] [PADDLE] Transaction complete, but didn't get license key.");
                
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(()=>
                {
                    MessageWindow.ShowDialog("Thank you for your purchase! A license key has been sent to your email address.", TrialWindowInstance);
                }));
                
                return;
            }

            // Quotes are removed as in OnPaste before the key is split into the boxes.
            string licenseKey = licenseKeyToSet.Replace("\"", "");
            
            ShowEnterLicenseKey(true);
            ApplyLicenseStringToControls(licenseKey);

            // Activation is queued at Background priority so it runs after this event handler
            // returns and after the boxes have finished updating.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(()=>
            {
                HandleActivating();
            }));
        }

        private void Paddle_TransactionErrorEvent(object sender, TransactionErrorEventArgs e)
        {
            CLRLogger.E(TAG, "[UX] [TRIALWND] [PADDLE] Transaction error: " + ZaltefenWPFExtendedFunctionality.FormatStringToOutputNulls(e.Error));

            // Hides the waiting panel, which also stops the monitor timer, and then closes any
            // checkout window still tracked.
            ShowContinueInPaddleWindow(false);
            // Checkout window should have closed itself at this point.
            ClosePaddleCheckoutWindow();

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(()=>
            {
                MessageWindow.ShowDialog("An error occurred.  Please try again or visit https://store.vendor.example to purchase.", TrialWindowInstance);
            }));
        }

        private void PurchaseAirParrotButton_Click(object sender, RoutedEventArgs e)
        {
            CLRLogger.I(TAG, "[UX] [TRIALWND] User clicked purchase button");
            
            EnableClicks(false);

            // When Paddle could not be set up, the backup purchase URL is opened and the controls
            // are enabled again at once, because no checkout callback will do it.
            if (PaddleUnusable)
            {
                CLRLogger.W(TAG, "[UX] [TRIALWND] Paddle not usable, send user to web store to complete purchase");
                
                ShowAlternatePurchaseOption();

                EnableClicks(true);

                return;
            }

            // Controls stay disabled here; the product refresh callback in
            // ShowPaddlePurchaseWindow enables them again.
            ShowPaddlePurchaseWindow();
        }

        private void PurchaseHyperlink_Click(object sender, RoutedEventArgs e)
        {
            CLRLogger.I(TAG, "[UX] [TRIALWND] User clicked purchase hyperlink");
            
            EnableClicks(false);

            if (PaddleUnusable)
            {
                CLRLogger.W(TAG, "[UX] [TRIALWND] Paddle not usable, send user to web store to complete purchase");
                
                ShowAlternatePurchaseOption();

                EnableClicks(true);

                return;
            }

            ShowPaddlePurchaseWindow();
        }

        private void TryAirParrotButton_Click(object sender, RoutedEventArgs e)
        {
            CLRLogger.I(TAG, "[UX] [TRIALWND] User clicked try button");
            
            EnableClicks(false);

            // Clears any close block first, so this button always closes the window.
            AllowClose = true;
            this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Blocked only while a purchase refresh or checkout is pending, so the window cannot
            // close underneath the Paddle callback.
            if (!AllowClose)
            {
                CLRLogger.W(TAG, "[UX] [TRIALWND] Blocking close");
                e.Cancel = true;
                return;
            }
            
            // Another window may hold the shared instance, so it is cleared only when this window
            // owns it.
            if (TrialWindowInstance == this)
            {
                TrialWindowInstance = null;
            }

            //Disconnect from Paddle no matter what.
            //Paddle reconnects to events whereas doesn't require the trial window.
            AttachToPaddleEvents(false);
        }
        
        #endregion

        #region Static Events

        /// <summary>
        /// Runs on the dispatcher every 100 ms while the waiting panel is shown and keeps
        /// PaddleCheckoutWindowHandle in step with the windows titled "Paddle Checkout".
        /// </summary>
        static void PaddleWindowMonitorTimer_Tick(object sender, EventArgs e)
        {
            if (PaddleWindowMonitorTimerStillFiring)
                return;

            PaddleWindowMonitorTimerStillFiring = true;

            // A null result means no matching window was found; the first match's handle is kept
            // otherwise.
            Dictionary<IntPtr, string> windows = ZaltefenWindowsSystemFunctions.GetAppWindowHwndsByTitle("Paddle Checkout", true);

            if (windows == null)
            {
                // The window vanished after being seen, so the waiting panel is hidden, which also
                // stops this timer.
                if (PaddleCheckoutWindowHandle != IntPtr.Zero)
                {
                    CLRLogger.D(TAG, "[UX] [TRIALWND] [PADDLE] Lost Paddle checkout window handle");
                    TrialWindowInstance.ShowContinueInPaddleWindow(false);
                }
                
                PaddleCheckoutWindowHandle = IntPtr.Zero;
            }
            else
            {
                if (PaddleCheckoutWindowHandle == IntPtr.Zero)
                {
                    CLRLogger.D(TAG, "[UX] [TRIALWND] [PADDLE] Acquired Paddle checkout window handle");
                }
                
                PaddleCheckoutWindowHandle = windows.FirstOrDefault().Key;
            }

            PaddleWindowMonitorTimerStillFiring = false;
        }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// Fills the six boxes from a key with or without dashes. Without dashes, characters are
        /// collected six per part until six parts are full, so "ABCDEFGHIJKL" gives "ABCDEF" and
        /// "GHIJKL" with the other parts left null, and characters past the 36th are dropped.
        /// </summary>
        private void ApplyLicenseStringToControls(String text)
        {
            String[] parts = new string[6];

            if (text.Contains('-'))
            {
                // Split may return more or fewer than six parts; extra parts are ignored, and
                // boxes with no matching part keep their earlier text.
                parts = text.Split('-');
            }
            else
            {
                int j = 0;
            
                foreach (char c in text.ToCharArray())
                {
                    if (j >= parts.Length)
                    {
                        break;
                    }

                    parts[j] += c.ToString();
                    if (parts[j].Length % 6 == 0)
                    {
                        j++;
                    }
                }
            }

            if (parts.Count() >= 1)
            {
                // Each assignment raises LicenseTextBox_TextChanged, which moves focus and
                // rebuilds LicenseKey from the boxes filled so far.
                LicenseBoxOne.Text = parts[0];
            }
            
            if (parts.Count() >= 2)
            {
                LicenseBoxTwo.Text = parts[1];
            }
            
            if (parts.Count() >= 3)
            {
                LicenseBoxThree.Text = parts[2];
            }
            
            if (parts.Count() >= 4)
            {
                LicenseBoxFour.Text = parts[3];
            }
            
            if (parts.Count() >= 5)
            {
                LicenseBoxFive.Text = parts[4];
            }
            
            if (parts.Count() >= 6)
            {
                LicenseBoxSix.Text = parts[5];
            }
            
            // Runs after all box updates so focus ends on Activate, whichever box the change
            // handlers last focused.
            ActivateButton.Focus();

            // Overwrites the key that the change handlers rebuilt with the raw input text plus a
            // NUL, and then validates that value.
            LicenseKey = text + "\0";

            SetFormKeyValidationState();
        }

        /// <summary>
        /// Subscribes or unsubscribes this window's handlers on the shared Paddle instance. Because
        /// the handlers belong to this window, the Paddle singleton keeps a reference to it until
        /// they are removed in Window_Closing.
        /// </summary>
        private void AttachToPaddleEvents(bool attach)
        {
            // Before a successful Configure there is no Paddle instance whose events can be used,
            // so nothing is attached.
            if (!PaddleInitialized)
            {
                CLRLogger.W(TAG, "[UX] [TRIALWND] [PADDLE] Paddle not intialized, no need to attach to events.");
                return;
            }

            if (attach)
            {
                CLRLogger.I(TAG, "[UX] [TRIALWND] [PADDLE] Attaching to Paddle events");
                Paddle.Instance.TransactionCompleteEvent += Paddle_TransactionCompleteEvent;
                Paddle.Instance.TransactionErrorEvent += Paddle_TransactionErrorEvent;
                Paddle.Instance.TransactionBeginEvent += Paddle_TransactionBeginEvent;
                Paddle.Instance.LicensingCompleteEvent += Paddle_LicensingCompleteEvent;
                Paddle.Instance.LicensingErrorEvent += Paddle_LicensingErrorEvent;
                Paddle.Instance.LicensingStarting += Paddle_LicensingStarting;
                // The ILicenseWindow events are assigned rather than combined, so they hold only
                // this window's handlers while attached and become null on detach.
                LicensingCompleteEvent = Paddle_LicensingCompleteEvent;
                LicensingErrorEvent = Paddle_LicensingErrorEvent;
                Paddle.Instance.PageSubmitted += Paddle_PageSubmitted;
                Paddle.Instance.RecoveryCompleteEvent += Paddle_RecoveryCompleteEvent;
                Paddle.Instance.RecoveryErrorEvent += Paddle_RecoveryErrorEvent;
            }
            else
            {
                CLRLogger.I(TAG, "[UX] [TRIALWND] [PADDLE] Dettaching from Paddle events");
                Paddle.Instance.TransactionCompleteEvent -= Paddle_TransactionCompleteEvent;
                Paddle.Instance.TransactionErrorEvent -= Paddle_TransactionErrorEvent;
                Paddle.Instance.TransactionBeginEvent -= Paddle_TransactionBeginEvent;
                Paddle.Instance.LicensingCompleteEvent -= Paddle_LicensingCompleteEvent;
                Paddle.Instance.LicensingErrorEvent -= Paddle_LicensingErrorEvent;
                Paddle.Instance.LicensingStarting -= Paddle_LicensingStarting;
                LicensingCompleteEvent = null;
                LicensingErrorEvent = null;
                Paddle.Instance.PageSubmitted -= Paddle_PageSubmitted;
                Paddle.Instance.RecoveryCompleteEvent -= Paddle_RecoveryCompleteEvent;
                Paddle.Instance.RecoveryErrorEvent -= Paddle_RecoveryErrorEvent;
            }
        }

        /// <summary>
        /// Enables or disables every control that starts an action; when enabling, Activate is not
        /// simply turned on but is set from the current key's validity.
        /// </summary>
        private void EnableClicks(bool enable)
        {
            CLRLogger.D(TAG, "[UX] [TRIALWND] Enabling clicks " + enable.ToString());

            HaveLicenseButton.IsEnabled  = enable;
            HelpHyperlink.IsEnabled      = enable;
            PurchaseAirParrotButton.IsEnabled = enable;
            PurchaseHyperlink.IsEnabled = enable;
            TryAirParrotButton.IsEnabled = enable;

            if (enable)
            {
                SetFormKeyValidationState();
            }
            else
            {
                ActivateButton.IsEnabled = enable;
            }

            // Forces a layout pass so the enabled state shows before any blocking work that
            // follows.
            this.UpdateLayout();
        }
        
        /// <summary>
        /// Stores the current LicenseKey in the registry settings, shows a modal thank-you, and
        /// then closes the window with any close block lifted.
        /// </summary>
        private bool HandleActivating()
        {
            AirParrotRegistrySettings.LicenseKey = LicenseKey;
            MessageWindow.ShowDialog("Thank you for purchasing AirParrot 3!", TrialWindowInstance);
            
            AllowClose = true;
            Close();

            return true;
        }

        /// <summary>
        /// Sets up Paddle at most once per process. Any exception during configuration clears
        /// PaddleInitialized and sets PaddleUnusable, so this and every later window fall back to
        /// the web store.
        /// </summary>
        private void InitializePaddle()
        {
            CLRLogger.I(TAG, "[UX] [TRIALWND] [PADDLE] Initializing Paddle");
            
            if (PaddleUnusable)
            {
                CLRLogger.W(TAG, "[UX] [TRIALWND] [PADDLE] Paddle determined unusable for this instance.  Not attempting to initialize.");
                return;
            }
            
            if (PaddleInitialized)
            {
                CLRLogger.W(TAG, "[UX] [TRIALWND] [PADDLE] Paddle already initialized, no need to re-initialize");
            }
            else
            {
                // Set before the steps that can fail so a repeated call cannot configure Paddle
                // twice; each catch resets it.
                PaddleInitialized = true;

                PaddleProductConfig config = null;

                try
                {
                    config = new PaddleProductConfig
                    {
                        ProductName = "AirParrot 3",
                        VendorName = "Example Vendor"
                    };
                }
                catch (Exception ex)
                {
                    CLRLogger.E(TAG, "[UX] [TRIALWND] [PADDLE] Unable to setup Paddle product config.  Exception: " + ex.Message);
                    PaddleInitialized = false;
                    PaddleUnusable = true;
                    return;
                }

                try
                {
                    Paddle.Configure(PADDLEAPIKEY, PADDLEVENDORID, PADDLEWINPRODUCTID, config);
                }
                catch (Exception ex)
                {
                    CLRLogger.E(TAG, "[UX] [TRIALWND] [PADDLE] Unable to configure Paddle.  Exception: " + ex.Message);
                    PaddleInitialized = false;
                    PaddleUnusable = true;
                    return;
                }

                // Attempt to replace Paddle's license window with our own.
                try
                {
                    // Makes Paddle use TrialWindow as its license window, which is why the
                    // constructor has to handle instances built while checkout is open.
                    Paddle.Instance.OverrideLicenseWindow<TrialWindow>();
                }
                catch (Exception ex)
                {
                    CLRLogger.E(TAG, "[UX] [TRIALWND] [PADDLE] Unable to override Paddle license window.  Exception: " + ex.Message);
                    PaddleInitialized = false;
                    PaddleUnusable = true;
                    return;
                }
            }
            
            //Don't needlessly detach and re-attach to events.
            AttachToPaddleEvents(true);
            
            // The static timer is created once and shared; it is started and stopped only through
            // ShowContinueInPaddleWindow.
            if (PaddleWindowMonitorTimer == null)
            {
                PaddleWindowMonitorTimer = new DispatcherTimer();
                PaddleWindowMonitorTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                PaddleWindowMonitorTimer.Tick += PaddleWindowMonitorTimer_Tick;
            }
        }

        /// <summary>
        /// Clears the key boxes and shows the days left, expiring the trial when the count is out
        /// of range. It also disables Activate, since the boxes are now empty.
        /// </summary>
        private void PrepareTrialWindow()
        {
            LicenseBoxOne.Text = "";
            LicenseBoxTwo.Text = "";
            LicenseBoxThree.Text = "";
            LicenseBoxFour.Text = "";
            LicenseBoxFive.Text = "";
            LicenseBoxSix.Text = "";

            bool isExpired = AirParrotLicense.IsTrialExpired;
            // The trial lasts 7 days from its start date: started 2 days ago gives −2 + 7 = 5,
            // started today gives 7, and started 8 days ago gives −1.
            int numberOfDaysRemainingInTrial = (AirParrotLicense.TrialStartDate.Date - DateTime.Today.Date).Days + 7;
            
            AirParrotLicense.AirParrotNativeInstance.SetPRD(false);

            // Below zero means the trial has run out, and above 7 means the start date lies in the
            // future; both force expiry. Exactly 0 still shows "0 days".
            if (numberOfDaysRemainingInTrial < 0 || numberOfDaysRemainingInTrial > 7)
            {
                TrialExpiresInText.Text = "Trial Expired";

                AirParrotRegistrySettings.ForceExpireLicense();
                AirParrotLicense.ExpireTrial();
                
                isExpired = true;
            }
            else if (numberOfDaysRemainingInTrial == 1)
            {
                TrialExpiresInText.Text = "Trial expires in " + numberOfDaysRemainingInTrial + " day";
            }
            else
            {
                TrialExpiresInText.Text = "Trial expires in " + numberOfDaysRemainingInTrial + " days";
            }

            if (isExpired)
            {
                // An expired trial turns the try button into Quit; its click handler still just
                // closes the window.
                TryAirParrotButtonText.Text = "Quit";
            }

            ActivateButton.IsEnabled = false;
        }
        
        /// <summary>
        /// Shows a green check and enables Activate only for a key longer than 36 characters that
        /// passes the license check, shows a red check for a long key that fails, and shows neither
        /// for shorter input.
        /// </summary>
        private void SetFormKeyValidationState()
        {
            ShowErrorMessage(null);
            
            // A key built from six full boxes is 42 characters, so the check does not run while
            // any of the boxes is only partly filled.
            if ((LicenseKey != null) && (LicenseKey.Length > 36))
            {
                if (AirParrotLicense.CheckLicenseIsValid(LicenseKey) == true)
                {
                    ActivateButton.IsEnabled = true;
                    GreenCheck.Visibility = Visibility.Visible;
                    RedCheck.Visibility = Visibility.Collapsed;
                }
                else
                {
                    RedCheck.Visibility = Visibility.Visible;
                    GreenCheck.Visibility = Visibility.Collapsed;
                    ActivateButton.IsEnabled = false;
                }
            }
            else
            {
                RedCheck.Visibility = Visibility.Collapsed;
                GreenCheck.Visibility = Visibility.Collapsed;
                ActivateButton.IsEnabled = false;
            }
        }

        private void SetHyperlinks()
        {
            HelpHyperlink.NavigateUri = new Uri(App.GetHelpUrl());
        }

        private void ShowAlternatePurchaseOption()
        {
            // Used when Paddle is unusable; opens the backup purchase URL as a separate process.
            System.Diagnostics.Process.Start(new ProcessStartInfo(App.GetBackupPurchaseURL()));
        }

        /// <summary>
        /// Switches between the license-key page and the welcome/features page; exactly one pair of
        /// grids is visible at a time.
        /// </summary>
        public void ShowEnterLicenseKey(bool showLicenseKey)
        {
            if (showLicenseKey == true)
            {
                LicenseGrid.Visibility = Visibility.Visible;
                LicenseButtonGrid.Visibility = Visibility.Visible;
                FeaturesGrid.Visibility = Visibility.Collapsed;
                WelcomeButtonGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                LicenseGrid.Visibility = Visibility.Collapsed;
                LicenseButtonGrid.Visibility = Visibility.Collapsed;
                FeaturesGrid.Visibility = Visibility.Visible;
                WelcomeButtonGrid.Visibility = Visibility.Visible;
            }
        }

        internal void ShowErrorMessage(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                ErrorMessageText.Text = message;
                ErrorMessageText.Visibility = Visibility.Visible;
            }
            else
            {
                ErrorMessageText.Text = message;
                ErrorMessageText.Visibility = Visibility.Visible;
            }
        }
        
        /// <summary>
        /// Shows or hides the waiting panel and starts or stops the shared monitor timer with it.
        /// Expects PaddleWindowMonitorTimer to have been created by InitializePaddle.
        /// </summary>
        private void ShowContinueInPaddleWindow(bool show)
        {
            if (show)
            {
                ContinueInPaddleWindowGrid.Visibility = Visibility.Visible;
                PaddleWindowMonitorTimer.Start();
            }
            else
            {
                ContinueInPaddleWindowGrid.Visibility = Visibility.Collapsed;
                PaddleWindowMonitorTimer.Stop();
            }
        }
        
        /// <summary>
        /// Starts a Paddle purchase: it blocks closing, shows the waiting panel, refreshes the
        /// product, and opens checkout on success. The callback always lifts the close block and
        /// enables the controls again.
        /// </summary>
        private void ShowPaddlePurchaseWindow()
        {
            AllowClose = false;
            
            ShowContinueInPaddleWindow(true);
            
            // The product object is created on the first purchase and refreshed again on every
            // purchase.
            if (AP3PaddleProduct == null)
            {
                AP3PaddleProduct = PaddleProduct.CreateProduct(PADDLEWINPRODUCTID);
            }

            AP3PaddleProduct.Refresh(success =>
            {
                if (success)
                {
                    CLRLogger.I(TAG, "[UX] [TRIALWND] [PADDLE] Showing checkout window.");
                    // Raised only for the duration of the checkout call, so any TrialWindow
                    // constructed inside it returns early.
                    PreventPaddleFromOpeningNewTrialWindow = true;
                    Paddle.Instance.ShowCheckoutWindowForProduct(AP3PaddleProduct, null, false, true, true);
                    PreventPaddleFromOpeningNewTrialWindow = false;
                }
                else
                {
                    CLRLogger.E(TAG, "[UX] [TRIALWND] [PADDLE] Unable to refresh Paddle product for purchase.");
                    
                    // On a failed refresh the user is pointed to the web store and the waiting
                    // panel is hidden, which also stops the monitor timer.
                    MessageWindow.ShowDialog("Unable to connect to in-app purchase service.  Please try again or visit https://store.vendor.example to purchase.", TrialWindowInstance);
                    ShowContinueInPaddleWindow(false);
                }
                
                AllowClose = true;
                EnableClicks(true);
            });
        }
        
        #endregion
        
        #region ILicenseWindow Implementation

        /// <summary>
        /// Raised for Paddle through ILicenseWindow; AttachToPaddleEvents sets both events to this
        /// window's handlers or clears them.
        /// </summary>
        public event LicensingCompleteEventHandler LicensingCompleteEvent;
        public event LicensingErrorEventHandler LicensingErrorEvent;

        void ILicenseWindow.Show()
        {
            this.Show();
        }

        /// <summary>
        /// A window that was never shown, such as one whose constructor returned early, is not
        /// loaded, so the request is ignored. Otherwise the checkout window is closed and the
        /// license-key page is shown in this window.
        /// </summary>
        void ILicenseWindow.ShowDialog()
        {
            if (!this.IsLoaded)
            {
                return;
            }
            
            CLRLogger.I(TAG, "[UX] [TRIALWND] [PADDLE] Paddle wants to show licnesing window.");
            
            ClosePaddleCheckoutWindow();
            ShowContinueInPaddleWindow(false);
            ShowEnterLicenseKey(true);
        }
        
        /// <summary>
        /// The handle is zeroed before closing so the monitor timer does not later treat the closed
        /// window as lost; does nothing when no handle has been acquired.
        /// </summary>
        private static void ClosePaddleCheckoutWindow()
        {
            if (PaddleCheckoutWindowHandle != IntPtr.Zero)
            {
                CLRLogger.I(TAG, "[UX] [TRIALWND] [PADDLE] Closing Paddle checkout window");
                
                IntPtr hwndToClose = PaddleCheckoutWindowHandle;
                PaddleCheckoutWindowHandle = IntPtr.Zero;
                
                ZaltefenWindowsSystemFunctions.CloseWindowWithHwnd(hwndToClose);
            }
        }
        #endregion
    }
}
