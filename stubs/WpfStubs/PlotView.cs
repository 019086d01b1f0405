// Plain stand-in for OxyPlot.Wpf, which the registry does not serve.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

[assembly: System.Windows.Markup.XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Draws a PlotModel and hands mouse input to its controller. There is no tracker, zoom
    /// rectangle or clipboard support.
    /// </summary>
    public class PlotView : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, OnModelChanged));

        // A copy of Model that worker threads can read when they call InvalidatePlot.
        private PlotModel _model;

        public PlotModel Model { get => (PlotModel)GetValue(ModelProperty); set => SetValue(ModelProperty, value); }
        /// <summary>
        /// In this stub the controller is a plain property set at construction, so ActualController
        /// returns whatever is assigned here, null included. In OxyPlot.Wpf, Controller is a
        /// dependency property, and ActualController falls back to a default controller when it is
        /// null.
        /// </summary>
        public IPlotController Controller { get; set; } = new PlotController();

        public PlotModel ActualModel => _model;
        Model IView.ActualModel => _model;
        public IController ActualController => Controller;
        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (PlotView)d;
            ((IPlotModel)e.OldValue)?.AttachPlotView(null);
            view._model = (PlotModel)e.NewValue;
            ((IPlotModel)view._model)?.AttachPlotView(view);
            view.InvalidatePlot(true);
        }

        public void InvalidatePlot(bool updateData = true)
        {
            var model = _model;
            if (model != null)
            {
                lock (model.SyncRoot)
                {
                    ((IPlotModel)model).Update(updateData);
                }
            }
            if (Dispatcher.CheckAccess())
            {
                InvalidateVisual();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(InvalidateVisual));
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            // A background everywhere, so the whole area receives mouse input.
            dc.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(RenderSize));
            var model = _model;
            if (model == null || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }
            lock (model.SyncRoot)
            {
                var rc = new DrawingRenderContext(dc, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                ((IPlotModel)model).Render(rc, ActualWidth, ActualHeight);
            }
        }

        /// <summary>
        /// Only mouse buttons, moves and the wheel are passed to the controller in this stub. Key
        /// presses are not passed on, whereas OxyPlot.Wpf also forwards keyboard gestures to the
        /// controller.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            CaptureMouse();
            e.Handled = ActualController.HandleMouseDown(this, new OxyMouseDownEventArgs
            {
                // WPF counts buttons from Left = 0, OxyPlot from None = 0, Left = 1.
                ChangedButton = (OxyMouseButton)((int)e.ChangedButton + 1),
                ClickCount = e.ClickCount,
                Position = GetPosition(e),
                ModifierKeys = GetModifierKeys(),
            });
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            e.Handled = ActualController.HandleMouseMove(this, new OxyMouseEventArgs { Position = GetPosition(e), ModifierKeys = GetModifierKeys() });
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            e.Handled = ActualController.HandleMouseUp(this, new OxyMouseEventArgs { Position = GetPosition(e), ModifierKeys = GetModifierKeys() });
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            e.Handled = ActualController.HandleMouseWheel(this, new OxyMouseWheelEventArgs { Delta = e.Delta, Position = GetPosition(e), ModifierKeys = GetModifierKeys() });
        }

        public void SetCursorType(CursorType cursorType)
        {
            Cursor = cursorType switch
            {
                CursorType.Pan => Cursors.Hand,
                CursorType.ZoomRectangle => Cursors.SizeNWSE,
                CursorType.ZoomHorizontal => Cursors.SizeWE,
                CursorType.ZoomVertical => Cursors.SizeNS,
                _ => Cursors.Arrow,
            };
        }

        // The tracker, zoom rectangle and clipboard are not supported by this stand-in.
        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        public void HideTracker()
        {
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }

        public void HideZoomRectangle()
        {
        }

        public void SetClipboardText(string text)
        {
        }

        private ScreenPoint GetPosition(MouseEventArgs e)
        {
            var p = e.GetPosition(this);
            return new ScreenPoint(p.X, p.Y);
        }

        private static OxyModifierKeys GetModifierKeys()
        {
            var keys = Keyboard.Modifiers;
            return (keys.HasFlag(ModifierKeys.Control) ? OxyModifierKeys.Control : OxyModifierKeys.None)
                | (keys.HasFlag(ModifierKeys.Alt) ? OxyModifierKeys.Alt : OxyModifierKeys.None)
                | (keys.HasFlag(ModifierKeys.Shift) ? OxyModifierKeys.Shift : OxyModifierKeys.None)
                | (keys.HasFlag(ModifierKeys.Windows) ? OxyModifierKeys.Windows : OxyModifierKeys.None);
        }
    }
}
