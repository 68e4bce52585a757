/*
 * Checks how AirParrotSourceListItem forms the text shown for each source type and how it is built
 * from an APApplication. FullName and DisplayName are computed from SourceType, Name, the display
 * index and resolution, and the application window fields. The tests trace one case per branch. No
 * registry or folder state is involved, so each test builds its own items and reads the properties
 * back.
 */
using System;
using System.Collections.Generic;
using Xunit;
using Zaltefen;

namespace AirParrot3.Tests
{
    public class SourceListItemTests
    {
        [Fact]
        public void DisplaysShowTheirNumberAndResolution()
        {
            // DisplayIndex is zero-based, so 1 becomes Display 2 in FullName, with width and
            // height joined by x. DisplayName keeps the raw Name.
            AirParrotSourceListItem display = new AirParrotSourceListItem { SourceType = AirParrotSourceListItem.SourceTypes.Display, Name = "DISPLAY2", DisplayIndex = 1, DisplayResWidth = 1920, DisplayResHeight = 1080 };
            AirParrotSourceListItem extended = new AirParrotSourceListItem { SourceType = AirParrotSourceListItem.SourceTypes.ExtendedDesktop, Name = "Extend Desktop", DisplayResWidth = 1280, DisplayResHeight = 720 };

            Assert.Equal("Display 2 (1920 x 1080)", display.FullName);
            Assert.Equal("DISPLAY2", display.DisplayName);
            Assert.Equal("Extend Desktop (1280 x 720)", extended.FullName);
            // For the extended desktop, DisplayName is a fixed text rather than Name.
            Assert.Equal("Extending Desktop", extended.DisplayName);
        }

        [Fact]
        public void ApplicationsShowTheirNameOrWindowName()
        {
            AirParrotSourceListItem app = new AirParrotSourceListItem { SourceType = AirParrotSourceListItem.SourceTypes.App, Name = "Notepad", ApplicationWindowName = "notes.txt" };
            Assert.Equal("Notepad", app.FullName);
            // DisplayName joins Name and window name with a dash. FullName uses only Name until
            // ApplicationShowWindowName is set.
            Assert.Equal("Notepad - notes.txt", app.DisplayName);

            app.ApplicationShowWindowName = true;
            Assert.Equal("notes.txt", app.FullName);

            app.ApplicationWindowName = "";
            // An empty window name drops both the dash and the suffix.
            Assert.Equal("Notepad", app.DisplayName);
        }

        [Fact]
        public void AudioAndMediaShowTheirNameAndANullNameHasNoDisplayName()
        {
            AirParrotSourceListItem media = new AirParrotSourceListItem { SourceType = AirParrotSourceListItem.SourceTypes.Media, Name = "movie.mp4" };
            AirParrotSourceListItem audio = new AirParrotSourceListItem { SourceType = AirParrotSourceListItem.SourceTypes.AudioOnly, Name = "Audio Only" };

            Assert.Equal("movie.mp4", media.FullName);
            Assert.Equal("Audio Only", audio.DisplayName);
            // Without a Name, even the extended desktop yields null rather than its fixed text.
            Assert.Null(new AirParrotSourceListItem { SourceType = AirParrotSourceListItem.SourceTypes.ExtendedDesktop }.DisplayName);
        }

        [Fact]
        public void AnApplicationWithWindowsHasASubMenu()
        {
            APApplication window = new APApplication { Name = "Notepad", WindowName = "b.txt", ProcessID = 42, HwndPointer = (IntPtr)7 };
            APApplication withWindows = new APApplication { Name = "Notepad", WindowName = "a.txt", ProcessID = 42, HwndPointer = (IntPtr)5, Children = new List<APApplication> { window } };
            APApplication withoutWindows = new APApplication { Name = "Calculator", WindowName = "Calculator", ProcessID = 43, Children = new List<APApplication>() };

            // The constructor takes the process id and window handle from the parent entry, 42 and
            // 5, not from the child's 7. It leaves the icon null when none is given.
            AirParrotSourceListItem item = new AirParrotSourceListItem(withWindows);

            Assert.True(item.HasSubMenu);
            Assert.Equal(AirParrotSourceListItem.SourceTypes.App, item.SourceType);
            Assert.Equal(42, item.ApplicationProcessId);
            Assert.Equal((nint)5, item.ApplicationHwnd);
            Assert.Null(item.ApplicationIcon);
            // An empty Children list gives no sub menu; only a non-empty one does.
            Assert.False(new AirParrotSourceListItem(withoutWindows).HasSubMenu);
        }

        [Fact]
        public void ShowingTheWindowNameRaisesFullName()
        {
            AirParrotSourceListItem app = new AirParrotSourceListItem { SourceType = AirParrotSourceListItem.SourceTypes.App, Name = "Notepad" };
            List<string> raised = new List<string>();
            // Collects every raised property name, so the assertion does not depend on order or on
            // other notifications.
            app.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            app.ApplicationShowWindowName = true;

            Assert.Contains("FullName", raised);
        }
    }
}
