// Stand-in for the outside ZaltefenWPFControls library: a message box window and a digits-only
// text box, built in code.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZaltefenWPFControls
{
    /// <summary>A modal message with OK, and Cancel when cancelText is given. OK gives DialogResult true, Cancel false.</summary>
    public class MessageWindow : Window
    {
        public static string OkButtonDefaultText = "OK";

        public MessageWindow(string message) : this(message, "", OkButtonDefaultText, null) { }

        public MessageWindow(string message, string title) : this(message, title, OkButtonDefaultText, null) { }

        public MessageWindow(string message, string title, string okText) : this(message, title, okText, null) { }

        public MessageWindow(string message, string title, string okText, string cancelText)
        {
            Title = title ?? "";
            Width = 400;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            Button ok = new Button { Content = okText ?? OkButtonDefaultText, MinWidth = 75, Margin = new Thickness(4), IsDefault = true };
            ok.Click += (s, e) => DialogResult = true;
            buttons.Children.Add(ok);
            if (cancelText != null)
            {
                Button cancel = new Button { Content = cancelText, MinWidth = 75, Margin = new Thickness(4), IsCancel = true };
                cancel.Click += (s, e) => DialogResult = false;
                buttons.Children.Add(cancel);
            }

            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) });
            panel.Children.Add(buttons);
            Content = panel;
        }

        /// <summary>Shows the message modally over owner, or centred on the screen without one.</summary>
        public static bool? ShowDialog(string message, Window owner)
        {
            MessageWindow window = new MessageWindow(message);
            if (owner != null && owner.IsVisible)
                window.Owner = owner;
            else
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            return window.ShowDialog();
        }
    }

    /// <summary>A text box that takes digits only, typed or pasted.</summary>
    public class NumericTextBox : TextBox
    {
        public NumericTextBox()
        {
            DataObject.AddPastingHandler(this, (s, e) =>
            {
                string text = e.DataObject.GetData(DataFormats.Text) as string;
                if (text == null || !text.All(char.IsDigit))
                    e.CancelCommand();
            });
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!e.Text.All(char.IsDigit))
                e.Handled = true;
            base.OnPreviewTextInput(e);
        }
    }
}
