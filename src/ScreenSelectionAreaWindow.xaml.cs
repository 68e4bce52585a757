/*
 * A full-screen overlay window that lets the user pick a rectangle on one screen. The picked
 * rectangle is the grdInterior grid, framed by four dimming rectangles (LeftRect, TopRect,
 * RightRect, BottomRect) whose sizes encode its position. Every move or resize goes through
 * ResizeBorderBackground, which clamps the requested geometry to InternalBoundsRectangle, resizes
 * the frame and records the result in the Last* fields. Edge and corner borders resize through a
 * blocking DragDrop.DoDragDrop loop whose QueryContinueDrag handler recomputes geometry from the
 * cursor offset. Pressing on the interior moves it through ordinary mouse-move handling. Select
 * leaves desktop coordinates in the Last* fields; Cancel or Escape leaves them NaN.
 */
using Zaltefen;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WinForms = System.Windows.Forms;

namespace AirParrot3
{
  /// <summary>
  /// Interaction logic for ScreenSelectionAreaWindow.xaml
  /// </summary>
  public partial class ScreenSelectionAreaWindow : Window
  {
    /// <summary>
    /// Log tag passed to CLRLogger.
    /// </summary>
    static private string TAG = "ScreenSelect";

    /// <summary>
    /// Geometry from the last ResizeBorderBackground call, relative to the window, which sits at
    /// the screen origin. SelectButton_Click overwrites LastLeft and LastTop with desktop
    /// coordinates, and ClearLastPosition resets all four to NaN.
    /// </summary>
    public double LastHeight = double.NaN;
    public double LastLeft = double.NaN;
    public double LastTop = double.NaN;
    public double LastWidth = double.NaN;

    /// <summary>
    /// Re-entrancy guard for the QueryContinueDrag handlers. While set, further drag callbacks
    /// return at once instead of starting a second geometry update.
    /// </summary>
    public bool InProcessOfManuallySettingValue;
    /// <summary>
    /// Area the selection must stay inside, compared against window-relative top/left values in
    /// ResizeBorderBackground.
    /// </summary>
    public System.Drawing.Rectangle InternalBoundsRectangle;
    public MouseDownFunctions MouseDownFunction;
    /// <summary>
    /// Screen covered by the window; the constructor sets it as the window's position and fixed
    /// size.
    /// </summary>
    public System.Drawing.Rectangle ScreenBoundsRectangle;

    /// <summary>
    /// Near-invisible window created by CreateDragAreaMask during a drag move; null when none is
    /// shown.
    /// </summary>
    private Window DragAreaMaskWindow;
    /// <summary>
    /// Border being dragged, used by GiveFeedback to keep the matching cursor during the drag loop.
    /// </summary>
    private ResizeDirection DragDirection = ResizeDirection.None;
    private bool DragCaptureOnlyHeight;
    private bool DragCaptureOnlyWidth;
    private bool DragHeightCanChangeTop;
    /// <summary>
    /// Last cursor point handled during a drag, so repeated QueryContinueDrag callbacks at the same
    /// position do no work.
    /// </summary>
    private System.Drawing.Point DragLastCurrentMousePoint;
    /// <summary>
    /// Cursor point when the drag began; every delta is measured from here, not from the previous
    /// callback.
    /// </summary>
    private System.Drawing.Point DragMousePoint;
    /// <summary>
    /// Geometry captured at drag start. The new geometry is always original plus the total delta,
    /// so rounding does not accumulate.
    /// </summary>
    private double DragOriginalHeight;
    private double DragOriginalLeft;
    private double DragOriginalTop;
    private double DragOriginalWidth;
    /// <summary>
    /// The inverse flags negate a delta, so moving toward the top or left edge grows the area. The
    /// capture-only flags zero the other axis. The can-change flags shift the origin by the delta.
    /// </summary>
    private bool DragUseInverseHeightDifference;
    private bool DragUseInverseWidthDifference;
    private bool DragWidthCanChangeLeft;
    /// <summary>
    /// State for moving by pressing the interior, handled in Window_MouseMove.
    /// </summary>
    private bool IsMouseDown = false;
    private bool IsMouseDragging = false;
    private Point MouseDragOffset = new Point(0, 0);
    private Point StartPoint;

    /// <summary>
    /// Places the window exactly over screenBoundsRectangle. The selection is laid out on Loaded,
    /// once grdInterior has an actual size.
    /// </summary>
    public ScreenSelectionAreaWindow(System.Drawing.Rectangle screenBoundsRectangle, System.Drawing.Rectangle internalBoundsRectangle)
    {
      InitializeComponent();
      this.ScreenBoundsRectangle = screenBoundsRectangle;
      this.InternalBoundsRectangle = internalBoundsRectangle;

      this.Top = this.ScreenBoundsRectangle.Top;
      this.Left = this.ScreenBoundsRectangle.Left;
      // Setting min equal to max fixes the window size, so only the inner frame changes.
      this.MinHeight = this.MaxHeight = this.ScreenBoundsRectangle.Height;
      this.MinWidth = this.MaxWidth = this.ScreenBoundsRectangle.Width;

      // ResizeBorderBackground reads grdInterior.ActualWidth/ActualHeight, which are only valid
      // after layout, so the first placement waits for Loaded.
      this.Loaded += ScreenSelectionAreaWindow_Loaded;
    }

    #region Event Handlers

    #region Borders
    private void BottomResizeBorder_MouseEnter(object sender, MouseEventArgs e)
    {
      SetResizeCursor(ResizeDirection.Bottom);
    }

    private void BottomResizeBorder_MouseLeave(object sender, MouseEventArgs e)
    {
      ResetCursor();
    }

    /// <summary>
    /// Each border's PreviewMouseDown passes the screen-pixel cursor position and its direction to
    /// SetDragResize, which blocks until the mouse button is released.
    /// </summary>
    private void BottomResizeBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      var mousePoint = System.Windows.Forms.Control.MousePosition;
      SetDragResize(mousePoint, ResizeDirection.Bottom);
    }

    private void BottomLeftResizeBorder_MouseEnter(object sender, MouseEventArgs e)
    {
      SetResizeCursor(ResizeDirection.BottomLeft);
    }

    private void BottomLeftResizeBorder_MouseLeave(object sender, MouseEventArgs e)
    {
      ResetCursor();
    }

    private void BottomLeftResizeBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      var mousePoint = System.Windows.Forms.Control.MousePosition;
      SetDragResize(mousePoint, ResizeDirection.BottomLeft);
    }

    private void BottomRightResizeBorder_MouseEnter(object sender, MouseEventArgs e)
    {
      SetResizeCursor(ResizeDirection.BottomRight);
    }

    private void BottomRightResizeBorder_MouseLeave(object sender, MouseEventArgs e)
    {
      ResetCursor();
    }

    private void BottomRightResizeBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      var mousePoint = System.Windows.Forms.Control.MousePosition;
      SetDragResize(mousePoint, ResizeDirection.BottomRight);
    }

    private void LeftResizeBorder_MouseEnter(object sender, MouseEventArgs e)
    {
      SetResizeCursor(ResizeDirection.Left);
    }

    private void LeftResizeBorder_MouseLeave(object sender, MouseEventArgs e)
    {
      ResetCursor();
    }

    private void LeftResizeBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      var mousePoint = System.Windows.Forms.Control.MousePosition;
      SetDragResize(mousePoint, ResizeDirection.Left);
    }

    private void RightResizeBorder_MouseEnter(object sender, MouseEventArgs e)
    {
      SetResizeCursor(ResizeDirection.Right);
    }

    private void RightResizeBorder_MouseLeave(object sender, MouseEventArgs e)
    {
      ResetCursor();
    }

    private void RightResizeBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      var mousePoint = System.Windows.Forms.Control.MousePosition;
      SetDragResize(mousePoint, ResizeDirection.Right);
    }

    /// <summary>
    /// Raised repeatedly during DoDragDrop. Turning off the default drag cursors keeps the resize
    /// cursor for DragDirection instead of the drag-and-drop cursor.
    /// </summary>
    private void ScreenSelectionAreaWindow_GiveFeedback(object sender, GiveFeedbackEventArgs e)
    {
      SetResizeCursor(DragDirection);

      e.UseDefaultCursors = false;
      e.Handled = true;
    }

    private void ScreenSelectionAreaWindow_Loaded(object sender, RoutedEventArgs e)
    {
      // All NaN means keep the current interior size and centre it within InternalBoundsRectangle.
      ResizeBorderBackground(double.NaN, double.NaN, double.NaN, double.NaN);
    }

    /// <summary>
    /// QueryContinueDrag handler for a drag move. It offsets the original top/left by the cursor
    /// delta and keeps the original size.
    /// </summary>
    private void ScreenSelectionAreaWindow_DragMove_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
    {
      if (InProcessOfManuallySettingValue) return;

      try
      {
        // The deltas here use Control.MousePosition directly, without the DPI transform used for
        // resizing.
        var mousePoint = System.Windows.Forms.Control.MousePosition;

        // Skips callbacks where the cursor has not moved since the last update.
        if (DragLastCurrentMousePoint.X == mousePoint.X && DragLastCurrentMousePoint.Y == mousePoint.Y) return;

        InProcessOfManuallySettingValue = true;
        DragLastCurrentMousePoint = mousePoint;
        // Example: start (500, 300), now (520, 290) gives xDifference 20 and yDifference -10, so
        // the area moves 20 right and 10 up from its original spot.
        var yDifference = mousePoint.Y - DragMousePoint.Y;
        var xDifference = mousePoint.X - DragMousePoint.X;

        var newTop = DragOriginalTop + yDifference;
        var newLeft = DragOriginalLeft + xDifference;

        ResizeBorderBackground(newTop, newLeft, DragOriginalHeight, DragOriginalWidth);
      }
      catch (Exception ex)
      {
        CLRLogger.I(TAG, "Unable to move sceen selection area.  Exception: " + ex.Message);
      }

      // The guard is cleared after the catch as well, so one failed update does not block later
      // callbacks.
      InProcessOfManuallySettingValue = false;
    }

    /// <summary>
    /// QueryContinueDrag handler for a border resize. It applies the per-direction flags set by
    /// SetDragResize to the cursor delta from the drag start.
    /// </summary>
    private void ScreenSelectionAreaWindow_DragResize_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
    {
      if (InProcessOfManuallySettingValue) return;

      var mousePoint = System.Windows.Forms.Control.MousePosition;
      // Converts the screen-pixel cursor position to device-independent units with the window's
      // DPI transform, matching how DragMousePoint was stored. Example: at 150% scaling, device
      // (300, 150) becomes (200, 100).
      var dpifactor = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
      var result = dpifactor.Transform(new Point(mousePoint.X, mousePoint.Y));
      var compensatedDownPoint = new System.Drawing.Point((int)result.X, (int)result.Y);

      // No geometry update when the converted point equals the last one handled.
      if (DragLastCurrentMousePoint.X == compensatedDownPoint.X && DragLastCurrentMousePoint.Y == compensatedDownPoint.Y) return;

      InProcessOfManuallySettingValue = true;
      DragLastCurrentMousePoint = compensatedDownPoint;
      // Both deltas are in device-independent units.
      var yDifference = compensatedDownPoint.Y - DragMousePoint.Y;
      var xDifference = compensatedDownPoint.X - DragMousePoint.X;

      // Inversion comes before the axis masks. Example for TopLeft: cursor moved 10 up and 10 left
      // gives deltas -10, -10, inverted to +10, +10. Height and width each grow by 10, and top and
      // left each shift by 10.
      if (DragUseInverseHeightDifference) yDifference *= -1;
      if (DragUseInverseWidthDifference) xDifference *= -1;
      // Edge directions ignore the other axis, so dragging the bottom edge sideways changes
      // nothing horizontally.
      if (DragCaptureOnlyHeight) xDifference = 0;
      if (DragCaptureOnlyWidth) yDifference = 0;

      // Size changes by the delta. Top and left change only for edges on the top or left side,
      // which keeps the opposite edge fixed.
      var newHeight = DragOriginalHeight + yDifference;
      var newWidth = DragOriginalWidth + xDifference;
      var newTop = DragOriginalTop;
      var newLeft = DragOriginalLeft;

      if (DragHeightCanChangeTop) newTop -= yDifference;
      if (DragWidthCanChangeLeft) newLeft -= xDifference;

      // Because height and width are not NaN, ResizeBorderBackground clamps by shrinking the size
      // rather than shifting the area.
      ResizeBorderBackground(newTop, newLeft, newHeight, newWidth);
      InProcessOfManuallySettingValue = false;
    }

    private void TopResizeBorder_MouseEnter(object sender, MouseEventArgs e)
    {
      SetResizeCursor(ResizeDirection.Top);
    }

    private void TopResizeBorder_MouseLeave(object sender, MouseEventArgs e)
    {
      ResetCursor();
    }

    private void TopResizeBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      var mousePoint = System.Windows.Forms.Control.MousePosition;
      SetDragResize(mousePoint, ResizeDirection.Top);
    }

    private void TopLeftResizeBorder_MouseEnter(object sender, MouseEventArgs e)
    {
      SetResizeCursor(ResizeDirection.TopLeft);
    }

    private void TopLeftResizeBorder_MouseLeave(object sender, MouseEventArgs e)
    {
      ResetCursor();
    }

    private void TopLeftResizeBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      var mousePoint = System.Windows.Forms.Control.MousePosition;
      SetDragResize(mousePoint, ResizeDirection.TopLeft);
    }

    private void TopRightResizeBorder_MouseEnter(object sender, MouseEventArgs e)
    {
      SetResizeCursor(ResizeDirection.TopRight);
    }

    private void TopRightResizeBorder_MouseLeave(object sender, MouseEventArgs e)
    {
      ResetCursor();
    }

    private void TopRightResizeBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      var mousePoint = System.Windows.Forms.Control.MousePosition;
      SetDragResize(mousePoint, ResizeDirection.TopRight);
    }
    #endregion

    #region Buttons
    /// <summary>
    /// Over the buttons the cursor reverts to the default arrow. On leave it returns to the move
    /// cursor used over the interior.
    /// </summary>
    private void btnCancel_MouseEnter(object sender, MouseEventArgs e)
    {
      ResetCursor();
    }

    private void btnCancel_MouseLeave(object sender, MouseEventArgs e)
    {
      SetResizeCursor(ResizeDirection.All);
    }

    private void btnSelect_MouseEnter(object sender, MouseEventArgs e)
    {
      ResetCursor();
    }

    private void btnSelect_MouseLeave(object sender, MouseEventArgs e)
    {
      SetResizeCursor(ResizeDirection.All);
    }

    /// <summary>
    /// NaN Last* values mark the window as closed without a selection.
    /// </summary>
    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      ClearLastPosition();
      this.Close();
    }
    #endregion

    #region Interior
    private void grdInterior_MouseEnter(object sender, MouseEventArgs e)
    {
      SetResizeCursor(ResizeDirection.All);
    }

    private void grdInterior_MouseLeave(object sender, MouseEventArgs e)
    {
      SetResizeCursor(ResizeDirection.None);
    }

    /// <summary>
    /// Starts a possible interior move. Only presses whose Source is grdInterior itself count, so
    /// presses raised by child elements such as the buttons do not start a move.
    /// </summary>
    private void grdInterior_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.Source == grdInterior)
      {
        this.IsMouseDown = true;
        // Recorded relative to grd so Window_MouseMove can measure drag distance in the same
        // frame.
        this.StartPoint = e.GetPosition(grd);
        MouseDownFunction = MouseDownFunctions.Moving;
        e.Handled = true;
      }
    }
    #endregion

    #region Window
    /// <summary>
    /// Escape acts like Cancel: it clears the selection and closes.
    /// </summary>
    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape)
      {
        ClearLastPosition();
        this.Close();
      }
    }

    /// <summary>
    /// Ends an interior move on release, whatever element is under the cursor.
    /// </summary>
    private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      StopDragging();
      e.Handled = true;
    }

    /// <summary>
    /// Turns an interior press into a move once the pointer passes the system drag threshold, then
    /// repositions the area on each move.
    /// </summary>
    private void Window_MouseMove(object sender, MouseEventArgs e)
    {
      if (this.IsMouseDown)
      {
        if (!this.IsMouseDragging)
        {
          // Either axis passing SystemParameters' minimum drag distance starts the drag, so small
          // jitters on click do not move the area.
          if (Math.Abs(e.GetPosition(grd).X - StartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
              Math.Abs(e.GetPosition(grd).Y - StartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
          {
            this.IsMouseDragging = true;
            // Offset of the cursor inside grdInterior at drag start. Subtracting it below keeps
            // the grabbed point under the cursor instead of snapping the area's corner to it.
            MouseDragOffset = Mouse.GetPosition(grdInterior);
          }
        }

        if (this.IsMouseDragging)
        {
          var position = Mouse.GetPosition(grd);
          if (MouseDownFunction == MouseDownFunctions.Moving)
          {
            // NaN size selects move mode in ResizeBorderBackground: the current size is kept and
            // the position is clamped.
            ResizeBorderBackground(position.Y - MouseDragOffset.Y, position.X - MouseDragOffset.X, double.NaN, double.NaN);
          }
        }
      }
      else
      {
        // With no button held down, any pending function is cleared.
        MouseDownFunction = MouseDownFunctions.Nothing;
      }
    }

    private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
    {
    }
    #endregion

    #endregion

    #region Methods

    /// <summary>
    /// Central layout routine. It clamps the requested geometry, resizes the four dimming
    /// rectangles and the interior, reflows the buttons and records the result. NaN size means
    /// move: keep the current size and push the area back inside the bounds. A real size means
    /// resize: shrink it to fit. NaN top or left means centre.
    /// </summary>
    public void ResizeBorderBackground(double top, double left, double height, double width)
    {
      // Initial values
      var preserveDifference = true;
      // preserveDifference is true only when a size was given. It decides whether an overflow
      // shrinks the size or shifts the position.
      if (double.IsNaN(height) || double.IsNaN(width))
      {
        height = grdInterior.ActualHeight;
        width = grdInterior.ActualWidth;
        preserveDifference = false;
      }

      if (double.IsNaN(top) || double.IsNaN(left))
      {
        // Centres using the bounds' height and width. Example: bounds 1080 high and interior 300
        // high give top = 540 - 150 = 390.
        top = (this.InternalBoundsRectangle.Height / 2) - (grdInterior.ActualHeight / 2);
        left = (this.InternalBoundsRectangle.Width / 2) - (grdInterior.ActualWidth / 2);
      }

      // Verify values within bounds
      if (top < this.InternalBoundsRectangle.Top) top = this.InternalBoundsRectangle.Top;
      // Example: bounds bottom 1080, top 900, height 300 overflows by 120. A resize sets height to
      // 180; a move sets top to 780.
      if (top + height > this.InternalBoundsRectangle.Bottom)
      {
        if (preserveDifference) height = this.InternalBoundsRectangle.Bottom - top;
        else top = this.InternalBoundsRectangle.Bottom - height;
      }
      // Below the minimum size, the size is raised to the minimum and the previous position is
      // restored, so shrinking past the minimum from the top or left does not drift the area.
      if (height < grdInterior.MinHeight)
      {
        height = grdInterior.MinHeight;
        top = LastTop;
      }

      // The horizontal axis follows the same clamp, overflow and minimum rules as the vertical
      // axis above.
      if (left < this.InternalBoundsRectangle.Left) left = this.InternalBoundsRectangle.Left;
      if (left + width > this.InternalBoundsRectangle.Right)
      {
        if (preserveDifference) width = this.InternalBoundsRectangle.Right - left;
        else left = this.InternalBoundsRectangle.Right - width;
      }
      if (width < grdInterior.MinWidth)
      {
        width = grdInterior.MinWidth;
        left = LastLeft;
      }

      // The frame thicknesses encode the position. Left and top are the offset, and right and
      // bottom fill the rest of the screen. All are floored at 0 so the rectangles never get
      // negative sizes.
      var space = new Thickness(0, 0, 0, 0);
      space.Left = Math.Max(left, 0.0);
      space.Top = Math.Max(top, 0.0);
      // Example: screen width 1920, left 100, width 800 gives a right rectangle 1020 wide.
      space.Right = Math.Max(this.ScreenBoundsRectangle.Width - width - space.Left, 0.0);
      space.Bottom = Math.Max(this.ScreenBoundsRectangle.Height - height - space.Top, 0.0);

      // Set border sizes
      LeftRect.Width = space.Left;
      TopRect.Height = space.Top;
      RightRect.Width = space.Right;
      BottomRect.Height = space.Bottom;

      // Negative sizes are floored to 0.
      grdInterior.Width = width < 0 ? 0 : width;
      grdInterior.Height = height < 0 ? 0 : height;

      // When the interior is narrower than the two buttons plus spacer and margins, the buttons
      // stack vertically and the spacer collapses. This uses ActualWidth, which is refreshed by
      // UpdateLayout below, so the test reflects the size from before this call.
      if (grdInterior.ActualWidth < (spButtons.Margin.Left + btnCancel.ActualWidth + rectSpacer.Width + btnSelect.ActualWidth + spButtons.Margin.Right))
      {
        spButtons.Orientation = Orientation.Vertical;
        rectSpacer.Visibility = Visibility.Collapsed;
      }
      else
      {
        spButtons.Orientation = Orientation.Horizontal;
        rectSpacer.Visibility = Visibility.Visible;
      }

      // Forces layout now so ActualWidth/ActualHeight, which drag starts and later calls read,
      // reflect the new sizes.
      this.UpdateLayout();

      // Records the clamped values; the minimum-size branches above restore LastTop/LastLeft on a
      // later call.
      LastLeft = left;
      LastTop = top;
      LastHeight = height;
      LastWidth = width;
    }

    /// <summary>
    /// Keeps the current cursor while the left button is held, so a drag's resize cursor is not
    /// dropped when the pointer leaves a border.
    /// </summary>
    public void ResetCursor()
    {
      if (Mouse.LeftButton != MouseButtonState.Pressed)
      {
        this.Cursor = null;
      }
    }

    private void ClearLastPosition()
    {
      this.LastTop = double.NaN;
      this.LastLeft = double.NaN;
      this.LastHeight = double.NaN;
      this.LastWidth = double.NaN;
    }

    /// <summary>
    /// Shows a borderless, almost fully transparent window across the desktop area during a drag
    /// move. Returns false, and the caller aborts, when one is already shown.
    /// </summary>
    private bool CreateDragAreaMask()
    {
      if (DragAreaMaskWindow != null) return false;

      DragAreaMaskWindow = new Window();
      DragAreaMaskWindow.WindowStyle = WindowStyle.None;
      DragAreaMaskWindow.AllowsTransparency = true;
      DragAreaMaskWindow.AllowDrop = true;
      DragAreaMaskWindow.Background = null;
      // Opacity 0.01 keeps the window practically invisible while it still exists on screen.
      DragAreaMaskWindow.IsHitTestVisible = false;
      DragAreaMaskWindow.Topmost = false;
      DragAreaMaskWindow.ShowInTaskbar = false;
      DragAreaMaskWindow.SizeToContent = SizeToContent.WidthAndHeight;
      DragAreaMaskWindow.Opacity = .01;

      var rect = new System.Windows.Shapes.Rectangle();
      try
      {
        // Height is the absolute value of the topmost screen edge plus the bottom edge, and
        // likewise for width. Example: MaxScreenTop -1080 and MaxScreenBottom 1080 give 2160.
        rect.Height = (MainWindow.MaxScreenTop < 0 ? -1 * MainWindow.MaxScreenTop : MainWindow.MaxScreenTop) + MainWindow.MaxScreenBottom;
        rect.Width = (MainWindow.MaxScreenLeft < 0 ? -1 * MainWindow.MaxScreenLeft : MainWindow.MaxScreenLeft) + MainWindow.MaxScreenRight;
        DragAreaMaskWindow.Top = MainWindow.MaxScreenTop;
        DragAreaMaskWindow.Left = MainWindow.MaxScreenLeft;
      }
      catch
      {
        // If reading the screen extents throws, a fixed 20000-unit square centred on the origin is
        // used instead.
        rect.Height = 20000;
        rect.Width = 20000;
        DragAreaMaskWindow.Top = -10000;
        DragAreaMaskWindow.Left = -10000;
      }
      rect.Fill = new SolidColorBrush(Colors.White);
      DragAreaMaskWindow.Content = rect;

      DragAreaMaskWindow.Show();

      return true;
    }

    /// <summary>
    /// Closes the mask window and clears the reference; does nothing when no mask is shown.
    /// </summary>
    private void DestroyDragAreaMask()
    {
      if (DragAreaMaskWindow == null) return;

      DragAreaMaskWindow.Close();
      DragAreaMaskWindow = null;
    }

    private void OutputInfo()
    {


    }

    /// <summary>
    /// Starts a drag move of the whole area using the same blocking DoDragDrop loop as resizing,
    /// with both deltas applied to the origin.
    /// </summary>
    private void SetDragMove(System.Drawing.Point mousePoint)
    {
      // Returning early when a mask already exists also prevents a nested drag from starting.
      if (CreateDragAreaMask() == false) return;

      // The original position is rebuilt from the dimming rectangle sizes, relative to the screen
      // as ResizeBorderBackground takes it.
      DragOriginalLeft = LeftRect.Width;
      DragOriginalTop = TopRect.Height;
      DragOriginalHeight = grdInterior.ActualHeight;
      DragOriginalWidth = grdInterior.ActualWidth;
      DragMousePoint = mousePoint;
      DragDirection = ResizeDirection.All;
      DragUseInverseHeightDifference = false;
      DragUseInverseWidthDifference = false;
      DragCaptureOnlyHeight = false;
      DragCaptureOnlyWidth = false;
      DragHeightCanChangeTop = true;
      DragWidthCanChangeLeft = true;

      // DoDragDrop blocks until the button is released, calling QueryContinueDrag and GiveFeedback
      // along the way. The handlers are attached only for its duration and removed afterwards, so
      // later drags do not receive them.
      this.Activate();
      DragLastCurrentMousePoint = DragMousePoint;
      this.GiveFeedback += ScreenSelectionAreaWindow_GiveFeedback;
      this.QueryContinueDrag += ScreenSelectionAreaWindow_DragMove_QueryContinueDrag;
      var moveData = new DataObject("WindowMove", "WindowMove");
      // DragDropEffects.None allows no drop. The drag-and-drop loop serves only to track the
      // cursor, even outside the window.
      DragDrop.DoDragDrop(this, moveData, DragDropEffects.None);
      this.GiveFeedback -= ScreenSelectionAreaWindow_GiveFeedback;
      this.QueryContinueDrag -= ScreenSelectionAreaWindow_DragMove_QueryContinueDrag;

      // The button is up by now, so ResetCursor actually clears the cursor.
      ResetCursor();
      DestroyDragAreaMask();
    }

    /// <summary>
    /// Starts a border resize. It records the start geometry and cursor, sets the per-direction
    /// flags read by the resize QueryContinueDrag handler, and runs the blocking drag loop.
    /// </summary>
    private void SetDragResize(System.Drawing.Point mousePoint, ResizeDirection resizeDirection)
    {
      // None and All are not border directions, so nothing happens for them.
      if (resizeDirection == ResizeDirection.None || resizeDirection == ResizeDirection.All) return;

      // The start point is converted to device-independent units, the same conversion the
      // QueryContinueDrag handler applies to each later point.
      var dpifactor = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
      var result = dpifactor.Transform(new Point(mousePoint.X, mousePoint.Y));

      // As in SetDragMove, the original left/top come from the dimming rectangle sizes.
      DragOriginalLeft = LeftRect.Width;
      DragOriginalTop = TopRect.Height;
      DragOriginalHeight = grdInterior.ActualHeight;
      DragOriginalWidth = grdInterior.ActualWidth;
      DragMousePoint = new System.Drawing.Point((int)result.X, (int)result.Y);
      DragDirection = resizeDirection;
      DragUseInverseHeightDifference = false;
      DragUseInverseWidthDifference = false;
      DragCaptureOnlyHeight = false;
      DragCaptureOnlyWidth = false;
      // Every flag is reset before the switch, so no setting from a previous drag carries over.
      DragHeightCanChangeTop = false;
      DragWidthCanChangeLeft = false;
      // BottomRight has no case: with all flags false, both deltas add to the size and the origin
      // stays put.
      switch (resizeDirection)
      {
        case ResizeDirection.Bottom:
          DragCaptureOnlyHeight = true;
          break;

        case ResizeDirection.BottomLeft:
          DragUseInverseWidthDifference = true;
          DragWidthCanChangeLeft = true;
          break;

        case ResizeDirection.Left:
          DragUseInverseWidthDifference = true;
          DragCaptureOnlyWidth = true;
          DragWidthCanChangeLeft = true;
          break;

        case ResizeDirection.TopLeft:
          DragUseInverseHeightDifference = true;
          DragUseInverseWidthDifference = true;
          DragHeightCanChangeTop = true;
          DragWidthCanChangeLeft = true;
          break;

        case ResizeDirection.Top:
          DragUseInverseHeightDifference = true;
          DragCaptureOnlyHeight = true;
          DragHeightCanChangeTop = true;
          break;

        case ResizeDirection.TopRight:
          DragUseInverseHeightDifference = true;
          DragHeightCanChangeTop = true;
          break;

        case ResizeDirection.Right:
          DragCaptureOnlyWidth = true;
          break;
      }

      this.Activate();
      DragLastCurrentMousePoint = DragMousePoint;
      this.GiveFeedback += ScreenSelectionAreaWindow_GiveFeedback;
      this.QueryContinueDrag += ScreenSelectionAreaWindow_DragResize_QueryContinueDrag;
      var resizeData = new DataObject("WindowResize", "WindowResize");
      // Runs until the mouse button is released. Geometry changes happen inside the
      // QueryContinueDrag handler, not here.
      DragDrop.DoDragDrop(this, resizeData, DragDropEffects.None);
      this.GiveFeedback -= ScreenSelectionAreaWindow_GiveFeedback;
      this.QueryContinueDrag -= ScreenSelectionAreaWindow_DragResize_QueryContinueDrag;

      ResetCursor();
      DestroyDragAreaMask();
    }

    /// <summary>
    /// Converts the window-relative frame position to desktop coordinates by adding the screen
    /// origin. The size is taken from the interior's actual size.
    /// </summary>
    private void SelectButton_Click(object sender, RoutedEventArgs e)
    {
      LastLeft = LeftRect.Width + ScreenBoundsRectangle.Left;
      LastTop = TopRect.Height + ScreenBoundsRectangle.Top;
      LastHeight = grdInterior.ActualHeight;
      LastWidth = grdInterior.ActualWidth;
      this.Close();
    }

    /// <summary>
    /// Maps a direction to a cursor. Opposite edges share a cursor, and diagonal corners share NWSE
    /// or NESW.
    /// </summary>
    private void SetResizeCursor(ResizeDirection direction)
    {
      switch (direction)
      {
        case ResizeDirection.None:
          this.Cursor = null;
          break;

        case ResizeDirection.All:
          this.Cursor = Cursors.SizeAll;
          break;

        case ResizeDirection.Left:
          this.Cursor = Cursors.SizeWE;
          break;

        case ResizeDirection.Top:
          this.Cursor = Cursors.SizeNS;
          break;

        case ResizeDirection.Bottom:
          this.Cursor = Cursors.SizeNS;
          break;

        case ResizeDirection.Right:
          this.Cursor = Cursors.SizeWE;
          break;

        case ResizeDirection.TopLeft:
          this.Cursor = Cursors.SizeNWSE;
          break;

        case ResizeDirection.TopRight:
          this.Cursor = Cursors.SizeNESW;
          break;

        case ResizeDirection.BottomRight:
          this.Cursor = Cursors.SizeNWSE;
          break;

        case ResizeDirection.BottomLeft:
          this.Cursor = Cursors.SizeNESW;
          break;

        default:
          this.Cursor = null;
          break;
      }
    }

    /// <summary>
    /// Ends an interior move; called on left-button release.
    /// </summary>
    private void StopDragging()
    {
      this.IsMouseDown = false;
      this.IsMouseDragging = false;
      this.MouseDownFunction = MouseDownFunctions.Nothing;
    }
    #endregion

    #region Subdefinitions

    /// <summary>
    /// Which action an interior press has started.
    /// </summary>
    public enum MouseDownFunctions
    {
      Nothing,
      Moving,
      Resizing
    }

    /// <summary>
    /// Border or move direction used for cursors and resize flags; None marks no active direction.
    /// </summary>
    public enum ResizeDirection
    {
      None = -1,
      All = 0,
      Left = 1,
      TopLeft = 4,
      Top = 3,
      TopRight = 5,
      Right = 2,
      BottomRight = 8,
      Bottom = 6,
      BottomLeft = 7
    }

    #endregion
  }
}
