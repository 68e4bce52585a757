/*
 * A pop-out menu window that hangs beside a row of the main menu or of another submenu and shows
 * one of three panels, chosen in the constructor from the exact type of the parent item: a list of
 * applications, recent media files with open and clear buttons, or volume and underscan sliders
 * for a destination. After Show captures the mouse to the window's subtree, mouse handlers decide
 * when to close: a 750 ms CloseoutTimer runs while the pointer rests on the owner or main menu
 * outside this window, and a 500 ms OpenSubMenuTimer opens a nested SubMenuWindow for a hovered
 * application row. The chosen item is handed back through SelectedSubMenu; when a nested window
 * closes with a choice, its parent copies it and closes in turn, so a pick travels up the chain.
 * InProcessOfManuallySettingValue mutes the change handlers while the code itself sets list
 * selections, slider values or shows the file dialog, and CloseOut detaches handlers, closes any
 * child and re-enables the main window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;
using ZaltefenWPFObjects;
using System.Windows.Controls.Primitives;
using System.Drawing;

namespace AirParrot3
{
    /// <summary>
    /// Interaction logic for SubMenuWindow.xaml
    /// </summary>
    public partial class SubMenuWindow : Window
    {
        #region Private members

        /// <summary>
        /// Log tag passed to every CLRLogger call in this class.
        /// </summary>
        private static string TAG = "SubMenu";

        /// <summary>
        /// Assigned only when the owner is exactly a MainWindow, so it stays null in nested
        /// windows; nested windows are only ever built for App source rows, whose panel does not
        /// use it.
        /// </summary>
        private AirParrotNative.AirParrotNative AirParrotNativeInstance;
        /// <summary>
        /// Started by the mouse-move handler while the pointer is over the owner or main menu
        /// outside this window; its tick closes this window.
        /// </summary>
        private DispatcherTimer CloseoutTimer;
        private AirParrotDestinationListItem Destination;
        /// <summary>
        /// Set to true around code-driven changes to list selections and slider values, and while
        /// the file dialog is open, so the matching event handlers return early instead of acting
        /// on them.
        /// </summary>
        private bool InProcessOfManuallySettingValue = false;
        private MainWindow MainMenu;
        /// <summary>
        /// Delays opening a nested submenu; its Tag holds the row that should open when it ticks.
        /// </summary>
        private DispatcherTimer OpenSubMenuTimer;
        /// <summary>
        /// Last row grid entered, so repeated MouseEnter events for the same row do not close and
        /// reschedule the child submenu.
        /// </summary>
        private object PreviousMouseOverSender = null;
        /// <summary>
        /// Holds the child submenu currently opened from this window, or null when none is open.
        /// </summary>
        private SubMenuWindow PreviousSubMenuWindow = null;
        /// <summary>
        /// Row in the owner window that this submenu hangs from; used for hit tests on mouse moves
        /// and to forward clicks that land outside this window.
        /// </summary>
        private ListBoxItem ListBoxItem;
        /// <summary>
        /// Lets SubMenuWindow_SizeChanged re-anchor the window after it has loaded; set only while
        /// the recent media list is being cleared.
        /// </summary>
        private bool WatchForSizeChanged = false;

        #endregion // Private members

        #region Public members

        /// <summary>
        /// Item whose submenu this window shows; its exact type chooses the panel and SubMenuType.
        /// </summary>
        public AirParrotListItemBase ParentMenu;
        /// <summary>
        /// Shared across all instances; each window that gets past the HasSubMenu check adds itself
        /// once, the Contains check preventing a duplicate entry.
        /// </summary>
        public static List<SubMenuWindow> SubMenuWindows;
        public enum SubMenuTypes
        {
            Unknown = 0,
            Source = 1,
            Destination = 2
        }
        /// <summary>
        /// Stays Unknown when the constructor bails out; SetParentWindowSelectedItem only acts when
        /// it is Source.
        /// </summary>
        public SubMenuTypes SubMenuType = SubMenuTypes.Unknown;
        /// <summary>
        /// Passed unchanged as the OpenFileDialog filter when picking a media file.
        /// </summary>
        public static String MediaFileFilter;

        /// <summary>
        /// Result of this menu: an application row or a media file item, read by the parent window
        /// when this one closes.
        /// </summary>
        public AirParrotListItemBase SelectedSubMenu;
        public System.IO.FileInfo SelectedFile;
        /// <summary>
        /// Screen area in device pixels; OpenSubMenu converts it to device-independent units and
        /// hands the same value down to each child window.
        /// </summary>
        public System.Drawing.Rectangle PrimaryScreenWorkingArea;

        #endregion // Public members

        #region Constructors/Destructors

        /// <summary>
        /// If menu, owner or mainMenu is null the constructor returns before InitializeComponent,
        /// so the window has no content, no timers and is not registered; listBoxItem is not
        /// checked here but is dereferenced by the mouse handlers later.
        /// </summary>
        public SubMenuWindow(AirParrotListItemBase menu, Window owner, MainWindow mainMenu, ListBoxItem listBoxItem)
        {
            if (menu == null ||
                owner == null ||
                mainMenu == null)
            {
                return;
            }

            InitializeComponent();

            // All three panels start collapsed so that exactly one of them is made visible by the
            // branch below.
            ApplicationsGrid.Visibility = System.Windows.Visibility.Collapsed;
            MediaGrid.Visibility = System.Windows.Visibility.Collapsed;
            DestinationGrid.Visibility = System.Windows.Visibility.Collapsed;

            // An item without a submenu closes the window at once and returns before the window is
            // registered or any timer is made.
            if (!menu.HasSubMenu)
            {
                CloseOut();
                return;
            }

            if (SubMenuWindows == null)
            {
                SubMenuWindows = new List<SubMenuWindow>();
            }

            if (!SubMenuWindows.Contains(this))
            {
                SubMenuWindows.Add(this);
            }
            // Subscribed before any content is set, so size changes caused by filling the panels
            // before load are also re-anchored.
            this.SizeChanged += SubMenuWindow_SizeChanged;

            ParentMenu = menu;
            Owner = owner;
            MainMenu = mainMenu;
            ListBoxItem = listBoxItem;

            // Exact type comparison, so a subclass of MainWindow would not supply the native
            // instance.
            if (Owner.GetType() == typeof(MainWindow))
            {
                AirParrotNativeInstance = ((MainWindow)Owner).AirParrotNativeInstance;
            }

            // Exact type checks: a subclass of either list item type falls through to the final
            // else and closes the window.
            if (ParentMenu.GetType() == typeof(AirParrotSourceListItem))
            {
                SubMenuType = SubMenuTypes.Source;
                AirParrotSourceListItem s = (AirParrotSourceListItem)ParentMenu;
                switch (s.SourceType)
                {
                    case AirParrotSourceListItem.SourceTypes.App:
                        {
                            ApplicationsGrid.Visibility = System.Windows.Visibility.Visible;

                            // Each APApplication is wrapped in a new list item; a null or empty
                            // child list collapses the list box instead.
                            if (s.ApplicationChildren != null &&
                                s.ApplicationChildren.Count > 0)
                            {
                                bool match = false;
                                List<AirParrotSourceListItem> appChildren = new List<AirParrotSourceListItem>();
                                foreach (Zaltefen.APApplication app in s.ApplicationChildren)
                                {
                                    AirParrotSourceListItem i = new AirParrotSourceListItem(app);
                                    // In the first-level list only one row can be marked: the
                                    // match flag stops further checks after the first hit, which
                                    // is either the same process id or window handle, or a child
                                    // window of that row whose handle equals the selected source's
                                    // handle.
                                    if (owner.GetType() == typeof(MainWindow))
                                    {
                                        i.ApplicationShowWindowName = false;
                                        if (!match &&
                                            AirParrotSourceListItem.SelectedSource != null &&
                                            AirParrotSourceListItem.SelectedSource.SourceType == AirParrotSourceListItem.SourceTypes.App)
                                        {
                                            if (AirParrotSourceListItem.SelectedSource.ApplicationProcessId == i.ApplicationProcessId ||
                                                AirParrotSourceListItem.SelectedSource.ApplicationHwnd == i.ApplicationHwnd)
                                            {
                                                i.IsSelected = true;
                                                match = true;
                                            }
                                            else if (i.ApplicationChildren != null &&
                                                     i.ApplicationChildren.Count > 0)
                                            {
                                                foreach (Zaltefen.APApplication a in i.ApplicationChildren)
                                                {
                                                    if (AirParrotSourceListItem.SelectedSource.ApplicationHwnd == a.HwndPointer)
                                                    {
                                                        i.IsSelected = true;
                                                        match = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // In a nested list the rows show their window names and a
                                        // row is marked only when its window handle equals the
                                        // selected source's handle.
                                        i.ApplicationShowWindowName = true;
                                        if (AirParrotSourceListItem.SelectedSource != null &&
                                            AirParrotSourceListItem.SelectedSource.ApplicationHwnd == i.ApplicationHwnd)
                                        {
                                            i.IsSelected = true;
                                        }
                                    }

                                    appChildren.Add(i);
                                }
                                // The items source is a List<AirParrotSourceListItem>, which
                                // SetParentWindowSelectedItem casts back to that type.
                                ApplicationsListBox.ItemsSource = appChildren;
                                ApplicationsListBox.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                ApplicationsListBox.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            break;
                        }
                    case AirParrotSourceListItem.SourceTypes.Media:
						{
                            // The media panel sizes the window to its content in both directions,
                            // unlike nested windows, which OpenSubMenu gives a fixed width.
                            SizeToContent = SizeToContent.WidthAndHeight;
                            MediaGrid.Visibility = System.Windows.Visibility.Visible;

                            // The recent files are read again from the native layer each time this
                            // panel opens and stored on the main window instance, not on the
                            // owner.
                            MainWindow.MainWindowInstance.RecentFiles = MainWindow.MainWindowInstance.AirParrotNativeInstance.GetRecentMediaFiles();
                            if (MainWindow.MainWindowInstance.RecentFiles != null &&
                                MainWindow.MainWindowInstance.RecentFiles.Count > 0)
                            {
                                MediaRecentsListBox.ItemsSource = MainWindow.MainWindowInstance.RecentFiles;
                                MediaRecentsListBox.Visibility = System.Windows.Visibility.Visible;
                                MediaRecentFilesSeparator.Visibility = System.Windows.Visibility.Visible;
                                // The clear button is enabled only when there are recent files;
                                // otherwise it keeps whatever state the markup gives it.
                                MediaClearMenuButton.IsEnabled = true;
                            }
                            else
                            {
                                MediaRecentsListBox.Visibility = System.Windows.Visibility.Collapsed;
                                MediaRecentFilesSeparator.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            break;
                        }
                }
            }
            else if (ParentMenu.GetType() == typeof(AirParrotDestinationListItem))
            {
                SubMenuType = SubMenuTypes.Destination;
                Destination = (AirParrotDestinationListItem)menu;

                DestinationGrid.Visibility = System.Windows.Visibility.Visible;

                // Only TCP based services will support all of these, which are on the device
                if (AirParrotSourceListItem.SelectedSource?.SourceType == AirParrotSourceListItem.SourceTypes.AudioOnly ||
                    AirParrotSourceListItem.SelectedSource?.SourceType == AirParrotSourceListItem.SourceTypes.Media ||
                    Destination.DeviceType == Zaltefen.SQMDNSServiceDeviceType.SQMDNSServiceDeviceTypeDLNA ||
                    Destination.Service.IsAirPlayMirroring == true)
                {
                    DestinationUnderscanLabel.Visibility = System.Windows.Visibility.Collapsed;
                    DestinationUnderscanGrid.Visibility = System.Windows.Visibility.Collapsed;
                }

                // The flag stops both slider ValueChanged handlers from sending these starting
                // values straight back to the device; underscan comes back as a fraction and is
                // shown times 100, so 0.05 becomes 5 on the slider, and SetUnderscan divides by
                // 100 again.
                InProcessOfManuallySettingValue = true;
                DestinationVolumeSlider.Value = Destination.VolumeLevel;
                DestinationUnderscanSlider.Value = (AirParrotNativeInstance.GetUnderscan(Destination.Service)) * 100;
                InProcessOfManuallySettingValue = false;
            }
            else
            {
                // A parent item of any other type has no panel, so the window closes itself before
                // the timers are made.
                CloseOut();
                return;
            }
            // Timers are made only when the constructor reaches the end, so windows closed early
            // have null timers.
            SetTimers();
        }

        #endregion // Constructors/Destructors

        #region Public methods

        /// <summary>
        /// Hides the base Show rather than overriding it, so the capture and mouse handlers are
        /// attached only when Show is called through a SubMenuWindow reference. Capturing with
        /// SubTree routes clicks and moves anywhere on screen to this window, which is how
        /// SubMenuWindow_MouseDown can see clicks outside it.
        /// </summary>
        public new void Show()
        {
            base.Show();

            Mouse.AddLostMouseCaptureHandler(this, this.SubMenuWindow_LostMouseCapture);
            Mouse.AddMouseMoveHandler(this, this.SubMenuWindow_MouseMoved);
            Mouse.AddMouseDownHandler(this, this.SubMenuWindow_MouseDown);
            if (Mouse.Capture(this, CaptureMode.SubTree))
            {
                Zaltefen.CLRLogger.V(TAG, "Mouse captured to submenu");
            }
            else
            {
                Zaltefen.CLRLogger.V(TAG, "Failed to capture mouse to submenu");
            }
        }

        #endregion // Public methods

        #region Event handlers

        /// <summary>
        /// Entering a new row always closes the open child first, even when the new row has no
        /// submenu, so moving to any other row dismisses it; a child is then scheduled only for an
        /// exact Grid whose Tag is an AirParrotSourceListItem with a submenu.
        /// </summary>
        private void ApplicationsListBox_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            if (sender == PreviousMouseOverSender)
            {
                return;
            }
            PreviousMouseOverSender = sender;

            CloseSubMenu();

            if (sender.GetType() != typeof(Grid))
            {
                return;
            }

            Grid g = (Grid)sender;
            if (g.Tag == null)
            {
                return;
            }

            if (g.Tag.GetType() != typeof(AirParrotSourceListItem))
            {
                return;
            }

            AirParrotSourceListItem s = (AirParrotSourceListItem)g.Tag;
            if (!s.HasSubMenu)
            {
                return;
            }

            SetSubMenuToOpen(s);
        }

        /// <summary>
        /// Leaving the list forgets the last row and cancels any pending open, but leaves an
        /// already open child in place.
        /// </summary>
        private void ApplicationsListBox_MouseLeave(object sender, MouseEventArgs e)
        {
            PreviousMouseOverSender = null;
            SetSubMenuToOpen(null);
        }

        /// <summary>
        /// SetSelectedApplication resets SelectedIndex to -1 under the flag; without this guard
        /// that reset would come back here as a second selection change.
        /// </summary>
        private void ApplicationsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (InProcessOfManuallySettingValue)
            {
                return;
            }

            SetSelectedApplication();
        }

        /// <summary>
        /// Same checks as the hover path but without the repeated-sender test; the child still
        /// opens through the timer delay rather than at once.
        /// </summary>
        private void ApplicationsListBoxSubmenuButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            CloseSubMenu();

            if (sender.GetType() != typeof(Button))
            {
                return;
            }

            Button b = (Button)sender;
            if (b.Tag == null)
            {
                return;
            }

            if (b.Tag.GetType() != typeof(AirParrotSourceListItem))
            {
                return;
            }

            AirParrotSourceListItem s = (AirParrotSourceListItem)b.Tag;
            if (!s.HasSubMenu)
            {
                return;
            }

            SetSubMenuToOpen(s);
        }

        private void DestinationGrid_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Slider value is in percent and is converted to a fraction by SetUnderscan.
        /// </summary>
        private void DestinationUnderscanSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (InProcessOfManuallySettingValue)
            {
                return;
            }

            SetUnderscan(Destination, DestinationUnderscanSlider.Value);
        }

        /// <summary>
        /// Attached in SubMenuWindow_LostMouseCapture to slider thumbs and repeat buttons as well
        /// as used for the slider's LostFocus.
        /// </summary>
        private void DestinationVolumeSlider_LostFocus(object sender, RoutedEventArgs e)
        {
            // Unclear why the slider and thumb release the mouse,
            // but let's re-capture our mouse.
            if (Mouse.Capture(this, CaptureMode.SubTree))
            {
                Zaltefen.CLRLogger.V(TAG, "Mouse recaptured to submenu after volume slider lost focus");
            }
            else
            {
                Zaltefen.CLRLogger.V(TAG, "Failed to recapture mouse to submenu after volume slider lost focus");
            }
        }

        /// <summary>
        /// Sends the raw slider value as the device volume; SetVolumeForDestination maps NaN to
        /// -15.
        /// </summary>
        private void DestinationVolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (InProcessOfManuallySettingValue)
            {
                return;
            }

            SetVolumeForDestination(Destination, DestinationVolumeSlider.Value);
        }

        private void MediaClearMenuButton_Click(object sender, RoutedEventArgs e)
        {
            ClearRecentMediaList();
        }

        /// <summary>
        /// The flag is true while the file dialog is open, so moving from the panel onto the dialog
        /// does not close this window.
        /// </summary>
        private void MediaGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (InProcessOfManuallySettingValue)
            {
                return;
            }

            CloseOut();
        }

        private void MediaOpenButton_Click(object sender, RoutedEventArgs e)
        {
            OpenMediaSelector();
        }

        private void MediaRecentsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetSelectedMediaFileFromListSelection();
        }

        /// <summary>
        /// When a child closes after a choice, this window takes the same SelectedSubMenu and
        /// closes too, so the choice climbs one level at a time up to the first submenu.
        /// PreviousSubMenuWindow is cleared before CloseOut so CloseOut does not try to close the
        /// child that has already closed.
        /// </summary>
        private void PreviousSubMenuWindow_Closed(object sender, EventArgs e)
        {
            // Unclear why the submenu releases the mouse in some scenarios,
            // but let's re-capture our mouse.
            if (Mouse.Capture(this, CaptureMode.SubTree))
            {
                Zaltefen.CLRLogger.V(TAG, "Recaptured mouse to submenu after sub-submenu closed");
            }
            else
            {
                Zaltefen.CLRLogger.V(TAG, "Failed to recapture mouse to submenu after sub-submenu closed");
            }

            if (PreviousSubMenuWindow == null)
            {
                return;
            }
            if (PreviousSubMenuWindow.SelectedSubMenu == null)
            {
                return;
            }

            AirParrotListItemBase s = PreviousSubMenuWindow.SelectedSubMenu;
            SelectedSubMenu = s;
            PreviousSubMenuWindow = null;
            CloseOut();
        }

        #endregion // Event handlers

        #region Private methods

        /// <summary>
        /// Keeps the right edge fixed for a window that opens to the left of its owner: if Width is
        /// 300 and ActualWidth is 260, Left moves right by 40. This runs only before the window has
        /// loaded or while the recent media list is being cleared.
        /// </summary>
        private void SubMenuWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.IsLoaded == false || WatchForSizeChanged == true)
            {
                if (this.Width != this.ActualWidth)
                {
                    if (this.Left < this.Owner.Left)
                    {
                        this.Left = this.Left + (this.Width - this.ActualWidth);
                    }
                }
            }
        }

        /// <summary>
        /// Outside system tray mode capture loss is ignored; otherwise the choice is between
        /// recapturing to this window and hiding the whole main menu.
        /// </summary>
        private void SubMenuWindow_LostMouseCapture(object sender, MouseEventArgs e)
        {
            if (!App.SystemTrayMode)
            {
                // AirParrot's main menu shouldn't lose focus in non-themometer-mode
                return;
            }

            Zaltefen.CLRLogger.V(TAG, "Submenu lost mouse capture");
            base.OnLostMouseCapture(e);
            SubMenuWindow window = e.Source as SubMenuWindow;
            if (window == null)
            {
                return;
            }

            // Nothing happens when the window that raised the event still holds the capture.
            if (Mouse.Captured != window)
            {
                if (e.OriginalSource == window)
                {
                    // Slider thumbs and repeat buttons take capture while they are dragged or
                    // clicked. These handlers recapture to the submenu once that interaction ends.
                    // Each time capture is lost, the handlers are removed and attached again, so
                    // each is attached once.
                    if (Mouse.Captured != null &&
                        Mouse.Captured is Thumb &&
                        Mouse.Captured.GetType() == typeof(Thumb))
                    {
                        ((Thumb)Mouse.Captured).DragCompleted -= DestinationVolumeSlider_LostFocus;
                        ((Thumb)Mouse.Captured).DragCompleted += DestinationVolumeSlider_LostFocus;
                        ((Thumb)Mouse.Captured).PreviewMouseUp -= DestinationVolumeSlider_LostFocus;
                        ((Thumb)Mouse.Captured).PreviewMouseUp += DestinationVolumeSlider_LostFocus;
                    }
                    else if (Mouse.Captured != null &&
                        Mouse.Captured is RepeatButton &&
                        Mouse.Captured.GetType() == typeof(RepeatButton))
                    {
                        ((RepeatButton)Mouse.Captured).Click -= DestinationVolumeSlider_LostFocus;
                        ((RepeatButton)Mouse.Captured).Click += DestinationVolumeSlider_LostFocus;
                    }
                    // The main menu is hidden when capture went nowhere, or went to something that
                    // is neither inside the window nor the child submenu; a thumb or repeat button
                    // inside the window keeps the menu open.
                    if (Mouse.Captured == null ||
                        !(window.IsAncestorOf(Mouse.Captured as DependencyObject) ||
                        Mouse.Captured == this.PreviousSubMenuWindow))
                    {
                        if (this.MainMenu != null)
                        {
                            this.MainMenu.HideMenu();
                        }
                    }
                }
                else
                {
                    // Capture was released by an element inside the window, so capture is taken
                    // back and the event is marked handled; release by anything outside hides the
                    // main menu.
                    if (window.IsAncestorOf(e.OriginalSource as DependencyObject))
                    {
                        if (Mouse.Capture(this, CaptureMode.SubTree))
                        {
                            Zaltefen.CLRLogger.V(TAG, "  Mouse recaptured to submenu");
                        }
                        else
                        {
                            Zaltefen.CLRLogger.V(TAG, "  Failed to recapture mouse to submenu");
                        }
                        e.Handled = true;
                        return;
                    }
                    else
                    {
                        if (this.MainMenu != null)
                        {
                            this.MainMenu.HideMenu();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With subtree capture, a press anywhere reaches this handler. A press outside this window
        /// closes it and is replayed on the owner's row: a button under the pointer is invoked
        /// through its automation peer, which raises its Click, and otherwise the row is selected.
        /// A press outside both does nothing more than close.
        /// </summary>
        private void SubMenuWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Zaltefen.CLRLogger.V(TAG, "Mouse down on submenu");
            System.Windows.Point p = Mouse.GetPosition(this);
            Rect r = new Rect(0, 0, this.Width, this.Height);
            if (!r.Contains(p))
            {
                // Wow, they clicked outside this window!  Let's close out and 
                // send everything to the main window.
                Mouse.RemoveLostMouseCaptureHandler(this, this.SubMenuWindow_LostMouseCapture);
                CloseOut();

                // Hit tests here and below use positions relative to each element, so a rectangle
                // from 0,0 with the element's size covers exactly that element.
                System.Windows.Point p2 = Mouse.GetPosition(ListBoxItem);
                Rect r2 = new Rect(0, 0, ListBoxItem.ActualWidth, ListBoxItem.ActualHeight);
                if (r2.Contains(p2))
                {
                    IEnumerable<Button> buttons = ListBoxItem.FindVisualChildren<Button>();
                    if (buttons != null)
                    {
                        foreach (Button b in buttons)
                        {
                            System.Windows.Point p3 = Mouse.GetPosition(b);
                            Rect r3 = new Rect(0, 0, b.ActualWidth, b.ActualHeight);
                            if (r3.Contains(p3))
                            {
                                ButtonAutomationPeer peer = new ButtonAutomationPeer(b);
                                IInvokeProvider invokeProvider = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                                invokeProvider.Invoke();
                                return;
                            }
                        }
                    }
                    ListBoxItem.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// A mustBeOpen value of true starts the closeout timer, not the reverse. The pointer
        /// inside this window, or anywhere that is not over the owner or main menu, stops the
        /// timer; over the owner or main menu it starts, and after 750 ms the window closes. The
        /// check for the owner's row comes last, so hovering the row this window hangs from always
        /// wins and keeps it open.
        /// </summary>
        private void SubMenuWindow_MouseMoved(object sender, MouseEventArgs e)
        {
            System.Windows.Point p = Mouse.GetPosition(this);
            Rect r = new Rect(0, 0, this.Width, this.Height);
            bool mustBeOpen = false;
            if (!r.Contains(p))
            {
                mustBeOpen = false;
                if (PreviousSubMenuWindow != null)
                {
                    System.Windows.Point p2 = Mouse.GetPosition(PreviousSubMenuWindow);
                    Rect r2 = new Rect(0, 0, PreviousSubMenuWindow.Width, PreviousSubMenuWindow.Height);
                    if (r2.Contains(p2))
                    {
                        mustBeOpen = false;
                    }
                }

                System.Windows.Point p3 = Mouse.GetPosition(Owner);
                Rect r3 = new Rect(0, 0, Owner.Width, Owner.Height);
                if (r3.Contains(p3))
                {
                    mustBeOpen = true;
                }

                System.Windows.Point p4 = Mouse.GetPosition(MainMenu);
                Rect r4 = new Rect(0, 0, MainMenu.Width, MainMenu.Height);
                if (r4.Contains(p4))
                {
                    mustBeOpen = true;
                }

                System.Windows.Point p5 = Mouse.GetPosition(ListBoxItem);
                Rect r5 = new Rect(0, 0, ListBoxItem.ActualWidth, ListBoxItem.ActualHeight);
                if (r5.Contains(p5))
                {
                    mustBeOpen = false;
                }
            }

            if (mustBeOpen)
            {
                if (!CloseoutTimer.IsEnabled)
                {
                    CloseoutTimer.Start();
                }
            }
            else
            {
                if (CloseoutTimer.IsEnabled)
                {
                    CloseoutTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Stops first so the tick runs once, then detaches the capture-loss handler so the close
        /// does not hide the main menu.
        /// </summary>
        private void CloseoutTimer_Tick(object sender, EventArgs e)
        {
            CloseoutTimer.Stop();
            Mouse.RemoveLostMouseCaptureHandler(this, this.SubMenuWindow_LostMouseCapture);
            CloseOut();
        }

        /// <summary>
        /// Only an item whose exact type is one of the three list item types is opened; anything
        /// else in the Tag is ignored.
        /// </summary>
        private void OpenSubMenuTimer_Tick(object sender, EventArgs e)
        {
            OpenSubMenuTimer.Stop();
            if (OpenSubMenuTimer.Tag == null ||
                (OpenSubMenuTimer.Tag.GetType() != typeof(AirParrotListItemBase) &&
                    OpenSubMenuTimer.Tag.GetType() != typeof(AirParrotSourceListItem) &&
                    OpenSubMenuTimer.Tag.GetType() != typeof(AirParrotDestinationListItem)))
            {
                return;
            }
            AirParrotListItemBase b = (AirParrotListItemBase)OpenSubMenuTimer.Tag;
            OpenSubMenu(b);
        }

        /// <summary>
        /// Called by the parent through CloseSubMenu as well as by this window. Mouse handlers are
        /// removed before closing so the capture loss caused by the close does not hide the main
        /// menu. The child's Closed handler is unsubscribed before closing it, so its closure does
        /// not make this window copy a selection and close a second time. Any exception is
        /// swallowed, so a window that is already closing or half built does not throw here.
        /// </summary>
        public void CloseOut()
        {
            Mouse.RemoveLostMouseCaptureHandler(this, this.SubMenuWindow_LostMouseCapture);
            Mouse.RemoveMouseDownHandler(this, this.SubMenuWindow_MouseDown);
            Mouse.RemoveMouseMoveHandler(this, this.SubMenuWindow_MouseMoved);

            // Sort of a double check to make sure this gets closed out
            if (PreviousSubMenuWindow != null)
            {
                try
                {
                    PreviousSubMenuWindow.Closed -= PreviousSubMenuWindow_Closed;
                    PreviousSubMenuWindow.Close();
                    PreviousSubMenuWindow = null;
                }
                catch (Exception)
                {
                }
            }

            try
            {
                if (Owner != null &&
                    Owner.GetType() == typeof(MainWindow))
                {
                    // Re-enables the main window, which OpenMediaSelector disables while its
                    // dialog is open.
                    MainWindow.MainWindowInstance.SetEnabledState(true);
                }
                Owner.Activate();
                Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// WatchForSizeChanged is true only while the list collapses, so the window shrinks toward
        /// its right edge when it opens to the left of its owner; the window then closes.
        /// </summary>
        private void ClearRecentMediaList()
        {
            WatchForSizeChanged = true;

            MediaRecentsListBox.Visibility = System.Windows.Visibility.Collapsed;
            MediaRecentFilesSeparator.Visibility = System.Windows.Visibility.Collapsed;
            MainWindow.MainWindowInstance.AirParrotNativeInstance.ClearRecentMediaFiles();
            MainWindow.MainWindowInstance.RecentFiles = MainWindow.MainWindowInstance.AirParrotNativeInstance.GetRecentMediaFiles();
            MediaRecentsListBox.ItemsSource = MainWindow.MainWindowInstance.RecentFiles;

            WatchForSizeChanged = false;
            CloseOut();
        }

        private void CloseSubMenu()
        {
            if (PreviousSubMenuWindow == null)
            {
                return;
            }

            PreviousSubMenuWindow.CloseOut();
            PreviousSubMenuWindow = null;
        }

        /// <summary>
        /// The dialog starts in the last folder used when it still exists, otherwise in the user
        /// profile; if showing it throws, it is tried once more from the user profile, and a second
        /// failure counts as a cancel.
        /// </summary>
        private void OpenMediaSelector()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = MediaFileFilter;
            dialog.FilterIndex = 1;
            if (System.IO.Directory.Exists(AirParrotSettings.LastMediaFileOpenFolder))
            {
                dialog.InitialDirectory = AirParrotSettings.LastMediaFileOpenFolder;
            }
            else
            {
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            }
            dialog.Multiselect = false;

            // Set before showing the modal dialog so leaving the media panel does not close this
            // window and the main window cannot be used meanwhile.
            InProcessOfManuallySettingValue = true;
            MainWindow.MainWindowInstance.SetEnabledState(false);

            Zaltefen.CLRLogger.V(TAG, "Opening file selector with initial direcotry: " + dialog.InitialDirectory);
            bool? result = false;
            try
            {
                result = dialog.ShowDialog();
            }
            catch
            {
                try
                {
                    dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    result = dialog.ShowDialog();
                }
                catch
                {
                    Zaltefen.CLRLogger.I(TAG, "Failed to find a reasonable place to open the file dialog");
                    result = false;
                }
            }

            // Multiselect is off, so the loop takes the first file only; its folder is remembered
            // for the next time.
            if (result == true && dialog.FileNames != null)
            {
                foreach (String file in dialog.FileNames)
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(file);
                    AirParrotSettings.LastMediaFileOpenFolder = fi.DirectoryName;
                    SetSelectedMediaFile(fi);
                    break;
                }
                // A chosen file closes this window, so the parent receives it through
                // SelectedSubMenu; a cancel re-enables everything and leaves the menu open.
                InProcessOfManuallySettingValue = false;
				MainWindow.MainWindowInstance.SetEnabledState(true);
                CloseOut();
            }
            else
            {
                InProcessOfManuallySettingValue = false;
				MainWindow.MainWindowInstance.SetEnabledState(true);
            }
        }

        /// <summary>
        /// Only App source rows whose list container has been generated get a child; a non-App
        /// source returns without touching PreviousSubMenuWindow, and a missing container sets it
        /// to null.
        /// </summary>
        private void OpenSubMenu(AirParrotListItemBase item)
        {
            if (item == null)
            {
                return;
            }

            System.Windows.Point p5 = new System.Windows.Point(0, 0);
            ListBoxItem lbi = null;
            if (item.GetType() == typeof(AirParrotSourceListItem))
            {
                if (((AirParrotSourceListItem)item).SourceType == AirParrotSourceListItem.SourceTypes.App)
                {
                    DependencyObject fe = this.ApplicationsListBox.ItemContainerGenerator.ContainerFromItem(item);
                    if (fe != null && fe.GetType() == typeof(ListBoxItem))
                    {
                        lbi = (ListBoxItem)fe;
                    }
                }
                else
                {
                    return;
                }
            }

            if (lbi == null)
            {
                PreviousSubMenuWindow = null;
                return;
            }

            // The child gets this window as its owner and the main menu's width; its height
            // follows its content.
            PreviousSubMenuWindow = new SubMenuWindow(item, this, MainMenu, lbi);
            PreviousSubMenuWindow.PrimaryScreenWorkingArea = PrimaryScreenWorkingArea;
            PreviousSubMenuWindow.Width = this.Owner.ActualWidth;
            PreviousSubMenuWindow.SizeToContent = System.Windows.SizeToContent.Height;
            p5 = lbi.PointToScreen(new System.Windows.Point(0, 0));

            // Assumes this window is shown, since PresentationSource.FromVisual is used without a
            // null check.
            PresentationSource source = PresentationSource.FromVisual(this);
            // The working area values and the row's screen origin p5 are converted with the
            // device-to-DIP transform before being compared with Left, Top and Width, which are
            // in DIPs.
            System.Windows.Media.Matrix m = source.CompositionTarget.TransformFromDevice;
            System.Windows.Point p = m.Transform(p5);
            System.Windows.Point p2 = m.Transform(new System.Windows.Point(PrimaryScreenWorkingArea.Right, PrimaryScreenWorkingArea.Bottom));
            System.Windows.Point p3 = m.Transform(new System.Windows.Point(PrimaryScreenWorkingArea.Left, PrimaryScreenWorkingArea.Top));

            // A window that opened to the left keeps going left, overlapping this one by 10% of
            // the child width and clamped to the screen's left edge: Left 500 and width 300 gives
            // 500 - 300 + 30 = 230. Otherwise the child opens just right of the row and flips to
            // its left when it would pass the screen's right edge: row at 1400, row width 300,
            // child 300, right edge 1920 gives 2000 > 1920, so Left is 1100.
            if (this.Left < this.Owner.Left)
            {
                PreviousSubMenuWindow.Top = p.Y;
                if ((this.Left - PreviousSubMenuWindow.Width) < p3.X)
                {
                    PreviousSubMenuWindow.Left = p3.X;
                }
                else
                {
                    PreviousSubMenuWindow.Left = (this.Left - PreviousSubMenuWindow.Width) + (PreviousSubMenuWindow.Width * 0.1);
                }
            }
            else
            {
                PreviousSubMenuWindow.Top = p.Y;
                if ((p.X + lbi.ActualWidth + PreviousSubMenuWindow.Width) > p2.X)
                {
                    PreviousSubMenuWindow.Left = p.X - PreviousSubMenuWindow.Width;
                }
                else
                {
                    PreviousSubMenuWindow.Left = p.X + lbi.ActualWidth;
                }
            }

            // Limits the child so it cannot extend below the bottom of the working area.
            PreviousSubMenuWindow.MaxHeight = p2.Y - PreviousSubMenuWindow.Top;

            PreviousSubMenuWindow.Owner = this;
            PreviousSubMenuWindow.Closed += PreviousSubMenuWindow_Closed;
            PreviousSubMenuWindow.Show();
        }

        /// <summary>
        /// The selection is reset to -1 under the flag so the same row raises SelectionChanged
        /// again when clicked next time.
        /// </summary>
        private void SetSelectedApplication()
        {
            AirParrotSourceListItem s = null;
            if (ApplicationsListBox.SelectedItem == null ||
                ApplicationsListBox.SelectedIndex == -1)
            {
                return;
            }

            s = (AirParrotSourceListItem)ApplicationsListBox.SelectedItem;

            InProcessOfManuallySettingValue = true;
            ApplicationsListBox.SelectedIndex = -1;
            InProcessOfManuallySettingValue = false;

            if (s.HasSubMenu)
            {
                // A click within the hover delay opens the child now, so the pending open is
                // cancelled and cannot open a second one.
                SetSubMenuToOpen(null);
                OpenSubMenu(s);
                return;
            }

            // A leaf row is the result: it is stored, marked selected and this window closes,
            // which lets a parent's Closed handler pick it up.
            SelectedSubMenu = s;
            s.IsSelected = true;
            CloseOut();
        }

        /// <summary>
        /// Picking a recent file stores it as the result and closes the window.
        /// </summary>
        private void SetSelectedMediaFileFromListSelection()
        {
            if (MediaRecentsListBox.SelectedIndex == -1 ||
                MediaRecentsListBox.SelectedItem == null)
            {
                return;
            }

            System.IO.FileInfo fi = (System.IO.FileInfo)MediaRecentsListBox.SelectedItem;
            SetSelectedMediaFile(fi);
            CloseOut();
        }

        /// <summary>
        /// Builds a new Media source item from the file's name and full path and stores it as the
        /// result; it does not close the window.
        /// </summary>
        private void SetSelectedMediaFile(System.IO.FileInfo fi)
        {
            Zaltefen.CLRLogger.V(TAG, "File name: " + fi.Name + " Path: " + fi.FullName);
            AirParrotSourceListItem si = new AirParrotSourceListItem();
            si.SourceType = AirParrotSourceListItem.SourceTypes.Media;
            si.Name = fi.Name;
            si.MediaFileName = fi.Name;
            si.MediaFilePath = fi.FullName;
            SelectedSubMenu = si;
        }

        /// <summary>
        /// Acts only in a Source submenu whose source type is App and matches the given item's
        /// type; every row with the same process id is marked selected, and rows already marked are
        /// left as they are.
        /// </summary>
        public void SetParentWindowSelectedItem(AirParrotListItemBase parentWindowSelectedItem)
        {
            if (parentWindowSelectedItem == null)
            {
                return;
            }

            switch (SubMenuType)
            {
                case SubMenuTypes.Source:
                    {
                        if (parentWindowSelectedItem.GetType() == typeof(AirParrotSourceListItem))
                        {
                            AirParrotSourceListItem sli = (AirParrotSourceListItem)parentWindowSelectedItem;
                            if (sli.SourceType != ((AirParrotSourceListItem)ParentMenu).SourceType)
                            {
                                break;
                            }
                            else
                            {
                                switch (sli.SourceType)
                                {
                                    case AirParrotSourceListItem.SourceTypes.App:
                                        {
                                            if (ApplicationsListBox.ItemsSource == null ||
                                                ApplicationsListBox.Items == null ||
                                                ApplicationsListBox.Items.Count < 1)
                                            {
                                                break;
                                            }
                                            foreach (AirParrotSourceListItem i in (List<AirParrotSourceListItem>)ApplicationsListBox.ItemsSource)
                                            {
                                                if (i.ApplicationProcessId == sli.ApplicationProcessId)
                                                {
                                                    i.IsSelected = true;
                                                }
                                            }
                                            break;
                                        }
                                    default:
                                        break;
                                }
                            }
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Null cancels a pending open; an item replaces the Tag, so the row hovered last is the
        /// one that opens when the timer ticks.
        /// </summary>
        private void SetSubMenuToOpen(AirParrotSourceListItem item)
        {
            if (item == null)
            {
                OpenSubMenuTimer.Stop();
            }
            else
            {
                OpenSubMenuTimer.Tag = item;
                OpenSubMenuTimer.Start();
            }
        }

        /// <summary>
        /// Both timers run on the dispatcher thread, so their ticks run on the UI thread like the
        /// rest of this window.
        /// </summary>
        private void SetTimers()
        {
            OpenSubMenuTimer = new DispatcherTimer();
            OpenSubMenuTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            OpenSubMenuTimer.Tick += OpenSubMenuTimer_Tick;

            CloseoutTimer = new DispatcherTimer();
            CloseoutTimer.Interval = new TimeSpan(0, 0, 0, 0, 750);
            CloseoutTimer.Tick += CloseoutTimer_Tick;

            // A closed menu opens no child and closes out no more when a timer was still pending.
            Closed += (sender, e) =>
            {
                OpenSubMenuTimer.Stop();
                CloseoutTimer.Stop();
            };
        }

        /// <summary>
        /// Converts a percent value to a fraction: slider 5 becomes 0.05.
        /// </summary>
        private void SetUnderscan(AirParrotDestinationListItem item, double underscan)
        {
            if (item == null)
            {
                return;
            }

            double correctUnderscan = underscan / 100.0;
            AirParrotNativeInstance.SetUnderscan(item.Service, correctUnderscan);
        }

        /// <summary>
        /// A NaN slider value is sent as -15; any other value is cast to float and sent unchanged.
        /// </summary>
        private void SetVolumeForDestination(AirParrotDestinationListItem item, double volume)
        {
            if (item == null)
            {
                return;
            }

            float internalVolume;
            if (Double.IsNaN(volume))
            {
                internalVolume = -15f;
            }
            else
            {
                internalVolume = (float)volume;
            }

            AirParrotNativeInstance.SetVolumeLevelForDevice(internalVolume, item.Service);
        }

        #endregion // Private methods
    }
}
