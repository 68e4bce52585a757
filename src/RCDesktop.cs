/*
 * Holds a desktop's name and index together with its screen rectangle.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace AirParrot3
{
    public class RCDesktop
    {
        public String Name { get; set; }

        public int Index { get; set; }

        public Rect DesktopRect { get; set; }
    }
}
