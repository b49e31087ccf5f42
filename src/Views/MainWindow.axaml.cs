/*
 * Translates pointer presses, moves and releases on PageSurface into view-model calls. A press on
 * a placement starts a move, or a resize near its bottom-right corner. Any other press starts a
 * stroke that is previewed as it grows and ends as either a click or a drag. The window also feeds
 * the scroller's size to the view model as the viewport, and reacts to some view-model property
 * changes by focusing the search box, scrolling, or reselecting the thumbnail.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using IxmeTo.ViewModels;

namespace IxmeTo.Views;

/// <summary>
/// Turns pointer gestures on the page into view-model calls in PDF points: PageSurface is laid
/// out in points and scaled by the zoom, so positions relative to it are points already.
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Side, in points, of the square at a placement's bottom-right corner where a press resizes
    /// instead of moving it.
    /// </summary>
    private const double ResizeHandle = 10;
    /// <summary>
    /// Points of the drag in progress, or null when the press landed on a placement or no press is
    /// active.
    /// </summary>
    private List<Point>? _stroke;
    private Models.PlacementModel? _dragged;
    /// <summary>
    /// Offset of the pointer from the placement's top-left corner at the moment of the press.
    /// </summary>
    private Point _grab;
    private bool _resizing;

    public MainWindow()
    {
        InitializeComponent();
        PageScroller.SizeChanged += (_, e) =>
        {
            ViewModel.ViewportWidth = e.NewSize.Width;
            ViewModel.ViewportHeight = e.NewSize.Height - 32;
        };
    }

    private MainWindowViewModel ViewModel => (MainWindowViewModel)DataContext!;

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        ViewModel.Owner = this;
        ViewModel.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == nameof(MainWindowViewModel.IsSearchOpen) && ViewModel.IsSearchOpen)
                Dispatcher.UIThread.Post(() => SearchBox.Focus());
            // The previous page stands above the current one and grows with the zoom: scroll the current page into view.
            if (args.PropertyName is nameof(MainWindowViewModel.CurrentPageIndex) or nameof(MainWindowViewModel.Document) or nameof(MainWindowViewModel.ZoomLevel))
                Dispatcher.UIThread.Post(() => PageScroller.Offset = PageScroller.Offset.WithY(PageView.Bounds.Y), DispatcherPriority.Background);
            // New thumbnails clear the list's selection: mark the current page again.
            if (args.PropertyName == nameof(MainWindowViewModel.Thumbnails))
                Dispatcher.UIThread.Post(() => ThumbnailList.SelectedIndex = ViewModel.CurrentPageIndex);
        };
    }

    private void OnPagePressed(object? sender, PointerPressedEventArgs e)
    {
        var vm = ViewModel;
        var point = e.GetPosition(PageSurface);
        vm.IsNotesPanelOpen = false;
        FocusManager?.ClearFocus(); // Delete now acts on the page, not on the search box
        // Capturing keeps moves and the release coming to the surface even when the pointer leaves
        // it.
        e.Pointer.Capture(PageSurface);
        // In eraser mode placements are not picked, so the press starts a stroke that ends as a
        // click or a drag.
        var placement = vm.IsEraserMode ? null : vm.PlacementAt(point);
        if (placement != null)
        {
            vm.SelectedPlacement = placement;
            _dragged = placement;
            _grab = new Point(point.X - placement.X, point.Y - placement.Y);
            // Example: a placement 80 by 40 grabbed at offset (75, 35) resizes, since 75 > 70 and
            // 35 > 30; grabbed at (60, 35) it moves.
            _resizing = _grab.X > placement.Width - ResizeHandle && _grab.Y > placement.Height - ResizeHandle;
            return;
        }
        vm.SelectedPlacement = null;
        _stroke = [point];
    }

    private void OnPageMoved(object? sender, PointerEventArgs e)
    {
        var point = e.GetPosition(PageSurface);
        if (_dragged != null)
        {
            // Resizing sets the size to the pointer's distance from the placement's corner. Moving
            // subtracts the grab offset so the same point stays under the pointer.
            if (_resizing)
                ViewModel.ResizePlacement(_dragged, point.X - _dragged.X, point.Y - _dragged.Y);
            else
                ViewModel.MovePlacement(_dragged, point.X - _grab.X, point.Y - _grab.Y);
            return;
        }
        if (_stroke == null) return;
        _stroke.Add(point);
        var start = _stroke[0];
        // The pencil preview is a copy of the stroke. Other modes show a closed rectangle from the
        // start to the pointer.
        DragPreview.Points = ViewModel.IsPencilMode
            ? _stroke.ToList()
            : [start, new Point(point.X, start.Y), point, new Point(start.X, point.Y), start];
    }

    private async void OnPageReleased(object? sender, PointerReleasedEventArgs e)
    {
        e.Pointer.Capture(null);
        _dragged = null;
        if (_stroke == null) return;
        var stroke = _stroke;
        // Cleared before the awaits below, so a new press while they run starts its own stroke.
        _stroke = null;
        DragPreview.Points = [];
        var (start, end) = (stroke[0], stroke[^1]);
        // A press and release fewer than 3 points apart, adding the horizontal and vertical
        // distances, counts as a click. For example, (10, 10) to (11, 11) sums to 2.
        if (Math.Abs(end.X - start.X) + Math.Abs(end.Y - start.Y) < 3)
            await ViewModel.PageClickedAsync(start);
        else
            await ViewModel.PageDraggedAsync(stroke);
    }

    private void OnExitClick(object? sender, RoutedEventArgs e) => Close();
}
