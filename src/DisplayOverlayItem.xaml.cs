/*
 * Places a borderless overlay window over a given screen rectangle and makes it ignore mouse and
 * other input. Assigning Frame moves and resizes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using ZaltefenWPFObjects;

namespace AirParrot3
{
    /// <summary>
    /// Interaction logic for DisplayOverlayItem.xaml
    /// </summary>
    public partial class DisplayOverlayItem : Window
    {
        private Rect _frame;
        public Rect Frame
        {
            get
            {
                return _frame;
            }
            set
            {
                _frame = value;
                // The window is fully transparent while its size and position change, then shown
                // again at the new rectangle.
                this.Opacity = 0;
                this.Width = Frame.Width;
                this.Height = Frame.Height;
                this.Left = Frame.X;
                this.Top = Frame.Y;
                this.Opacity = 1;
            }
        }

        public DisplayOverlayItem(Rect frame)
        {
            InitializeComponent();
            Frame = frame;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The native window handle exists only from this point, so WindowInteropHelper can
            // return a usable handle here but not in the constructor.
            base.OnSourceInitialized(e);
            
            // Set this overlay item window to be transparent to any mouse or user input functions
            nint WindowHandle = new WindowInteropHelper(this).Handle;
            Win32.SetWindowExTransparent(WindowHandle);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
