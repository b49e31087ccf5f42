/*
 * Handles the page-interaction side of the main window view model: exclusive tool modes, clicks
 * and drags on the rendered page, and screenshots of an area. Clicks and drags become annotations
 * or placements on the current page. New annotations go into Document.Annotations and trigger a
 * re-render of the page. Placements go into Document.Placements and are mirrored into
 * CurrentPagePlacements for the view. Images shown for placements are loaded once and cached by
 * file path.
 */
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxmeTo.Models;
using IxmeTo.Services;
using IxmeTo.Views;
using PdfSharp.Drawing;
using SkiaSharp;

namespace IxmeTo.ViewModels;

/// <summary>
/// The 0.7 factor in FontSize matches the one used when placements are stamped on save, so
/// on-screen text has the size it will be saved at.
/// </summary>
public sealed record PlacementView(PlacementModel Model, Bitmap? Image, bool IsSelected)
{
    public double FontSize => Model.Height * 0.7;
}

/// <summary>
/// Annotation modes, the page gestures that make annotations and placements, and screenshots.
/// Points are PDF points with y from the top of the page.
/// </summary>
public sealed partial class MainWindowViewModel
{
    /// <summary>
    /// Sizes are in points: a 180 x 70 callout box and a 22 x 22 note marker.
    /// </summary>
    private const double CalloutWidth = 180, CalloutHeight = 70, NoteSize = 22;
    /// <summary>
    /// Loaded bitmaps are kept by file path and reused on every refresh of CurrentPagePlacements.
    /// </summary>
    private readonly Dictionary<string, Bitmap> _placementImages = new();

    /// <summary>
    /// Tool modes are meant to be exclusive; ClearModesExcept turns off every mode but the one
    /// named.
    /// </summary>
    [ObservableProperty] private bool _isScreenshotMode;
    [ObservableProperty] private bool _isTextMode;
    [ObservableProperty] private bool _isStickyNoteMode;
    [ObservableProperty] private bool _isHighlightMode;
    [ObservableProperty] private bool _isCalloutMode;
    [ObservableProperty] private bool _isDrawingMode;
    [ObservableProperty] private bool _isPencilMode;
    [ObservableProperty] private bool _isEraserMode;
    [ObservableProperty] private string _drawingShape = "Rectangle";
    [ObservableProperty] private PlacementModel? _selectedPlacement;

    public ObservableCollection<PlacementView> CurrentPagePlacements { get; } = new();

    /// <summary>
    /// Modes are matched by property name, so passing string.Empty, as Escape does, turns every
    /// mode off.
    /// </summary>
    private void ClearModesExcept(string mode)
    {
        if (mode != nameof(IsScreenshotMode)) IsScreenshotMode = false;
        if (mode != nameof(IsTextMode)) IsTextMode = false;
        if (mode != nameof(IsStickyNoteMode)) IsStickyNoteMode = false;
        if (mode != nameof(IsHighlightMode)) IsHighlightMode = false;
        if (mode != nameof(IsCalloutMode)) IsCalloutMode = false;
        if (mode != nameof(IsDrawingMode)) IsDrawingMode = false;
        if (mode != nameof(IsPencilMode)) IsPencilMode = false;
        if (mode != nameof(IsEraserMode)) IsEraserMode = false;
    }

    /// <summary>
    /// Any shape other than Ellipse or Line gets the rectangle text, which matches the Rectangle
    /// default.
    /// </summary>
    private string GetDrawingModeStatus() => DrawingShape switch
    {
        "Ellipse" => "Elips modu - elips çizmek için sürükleyin",
        "Line" => "Çizgi modu - çizgi çizmek için sürükleyin",
        _ => "Dikdörtgen modu - dikdörtgen çizmek için sürükleyin",
    };

    /// <summary>
    /// Choosing a shape also switches drawing mode on; the command is available only when a
    /// document is open.
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void SetDrawingShape(string shape)
    {
        DrawingShape = shape;
        IsDrawingMode = true;
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void ToggleScreenshotMode() => IsScreenshotMode = !IsScreenshotMode;

    /// <summary>Esc: closes the search bar and turns every mode off.</summary>
    [RelayCommand]
    private void Escape()
    {
        if (IsSearchOpen) CloseSearch();
        ClearModesExcept(string.Empty);
        SelectedPlacement = null;
    }

    /// <summary>A click on the page: text, callout, comment or eraser, by the mode.</summary>
    public async Task PageClickedAsync(Point point)
    {
        // Exactly one branch runs, and the eraser takes precedence. A null answer from the dialog
        // adds nothing, and the Add methods ignore blank text.
        if (IsEraserMode)
            EraseAt(point);
        else if (IsTextMode && await AskAsync(Strings.MenuAddText, Strings.AddTextTooltip) is { } text)
            AddTextPlacement(point, text);
        else if (IsCalloutMode && await AskAsync(Strings.CalloutLabel, Strings.CalloutWatermark) is { } callout)
            AddCallout(point, callout);
        else if (IsStickyNoteMode && await AskAsync(Strings.CommentLabel, Strings.CommentWatermark) is { } comment)
            AddComment(point, comment);
    }

    /// <summary>
    /// A null result from the dialog yields null; otherwise its first value is returned.
    /// </summary>
    private async Task<string?> AskAsync(string label, string watermark) =>
        (await InputDialog.ShowAsync(Owner!, label, (label, watermark, false)))?[0];

    /// <summary>A drag over the page, from its first point to its last: by the mode.</summary>
    public async Task PageDraggedAsync(IReadOnlyList<Point> points)
    {
        // Only the first and last points define the area, and normalizing lets a drag toward the
        // top-left work; the points in between matter only for the pencil.
        var area = new Rect(points[0], points[^1]).Normalize();
        // A drawing box is at least 1 x 1 point. A Line keeps its direction as offsets from the
        // area's top-left: a drag from (50, 80) to (10, 20) gives area (10, 20) and points (40,
        // 60), (0, 0).
        if (IsHighlightMode)
            AddAnnotation(new AnnotationModel { Type = AnnotationType.Highlight, X = area.X, Y = area.Y, Width = area.Width, Height = area.Height, Color = "#FFEB3B" });
        else if (IsDrawingMode)
            AddAnnotation(new AnnotationModel
            {
                Type = AnnotationType.Drawing, ShapeKind = DrawingShape, Color = "#E53935",
                X = area.X, Y = area.Y, Width = Math.Max(1, area.Width), Height = Math.Max(1, area.Height),
                Points = DrawingShape == "Line" ? [points[0] - area.TopLeft, points[^1] - area.TopLeft] : [],
            });
        else if (IsPencilMode && points.Count > 1)
        {
            // The pencil box is the bounding box of all points, and each point is stored as an
            // offset. The points (10, 20) and (30, 5) give X 10, Y 5, a 20 x 15 box, and offsets
            // (0, 15) and (20, 0).
            double x = points.Min(p => p.X), y = points.Min(p => p.Y);
            AddAnnotation(new AnnotationModel
            {
                Type = AnnotationType.Pencil, Color = "#1E88E5", X = x, Y = y,
                Width = points.Max(p => p.X) - x, Height = points.Max(p => p.Y) - y,
                Points = points.Select(p => new Point(p.X - x, p.Y - y)).ToList(),
            });
        }
        else if (IsScreenshotMode)
            await CaptureScreenshotAsync(area);
    }

    /// <summary>A callout box of 180 x 70 pt beside the point, linked to it.</summary>
    public void AddCallout(Point point, string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        // The box goes 24 points right of the click, or left of it when it would pass the page
        // edge. With page width 595 and a click at x 450, 450 + 24 + 180 = 654 > 595, so x = 246.
        // The box is then centred vertically on the click and clamped at 0.
        double x = point.X + 24 + CalloutWidth > PagePointWidth ? point.X - 24 - CalloutWidth : point.X + 24;
        AddAnnotation(new AnnotationModel
        {
            Type = AnnotationType.Callout, Color = "#1E88E5", Text = text, AnchorX = point.X, AnchorY = point.Y,
            X = Math.Max(0, x), Y = Math.Max(0, point.Y - CalloutHeight / 2), Width = CalloutWidth, Height = CalloutHeight,
        });
    }

    public void AddComment(Point point, string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        // A note's box starts at its anchor, and the author is the operating-system user name.
        AddAnnotation(new AnnotationModel
        {
            Type = AnnotationType.Note, Color = "#FFC107", Text = text, Author = Environment.UserName,
            X = point.X, Y = point.Y, AnchorX = point.X, AnchorY = point.Y, Width = NoteSize, Height = NoteSize,
        });
    }

    /// <summary>
    /// Annotations always go on the current page. Document must be set, which the HasDocument gate
    /// on the commands keeps true.
    /// </summary>
    private void AddAnnotation(AnnotationModel annotation)
    {
        annotation.PageIndex = CurrentPageIndex;
        Document!.Annotations.Add(annotation);
        AnnotationsChanged();
    }

    private void AnnotationsChanged()
    {
        _displayFor = null;
        RenderCurrentPageAsync();
    }

    /// <summary>Removes the topmost placement or annotation under the point.</summary>
    public void EraseAt(Point point)
    {
        // Placements are checked first, so a placement lying over an annotation is erased before
        // it.
        if (PlacementAt(point) is { } placement)
        {
            RemovePlacement(placement);
            return;
        }
        // The last matching annotation counts as the topmost. Its box grows 4 points on every
        // side, so a 1-point-tall line becomes a 9-point target.
        var annotation = Document!.Annotations.LastOrDefault(a => a.PageIndex == CurrentPageIndex &&
            new Rect(a.X, a.Y, a.Width, a.Height).Inflate(4).Contains(point));
        if (annotation == null) return;
        Document.Annotations.Remove(annotation);
        AnnotationsChanged();
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void AddText() => IsTextMode = true;

    public void AddTextPlacement(Point point, string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        // Width is measured with the same Arial at 24 * 0.7 = 16.8 points used on save, then
        // rounded up. The 24-point box is moved up 12 points so it is centred on the click. Text
        // mode ends after one placement.
        using var measure = XGraphics.CreateMeasureContext(new XSize(1, 1), XGraphicsUnit.Point, XPageDirection.Downwards);
        double width = measure.MeasureString(text, new XFont("Arial", 24 * 0.7)).Width;
        AddPlacement(new PlacementModel { Text = text, X = point.X, Y = point.Y - 12, Width = Math.Ceiling(width), Height = 24 });
        IsTextMode = false;
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void AddDate()
    {
        // The date goes in a 100 x 20 box 130 points from the page's right edge and 30 from the
        // top, clamped at 0 on narrow pages.
        string date = DateTime.Now.ToString("dd.MM.yyyy");
        AddPlacement(new PlacementModel { Text = date, X = Math.Max(0, PagePointWidth - 130), Y = 30, Width = 100, Height = 20 });
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task AddImage()
    {
        var path = await PickOpenAsync(Strings.MenuAddImage, "*.png", "*.jpg", "*.jpeg");
        // Images are capped at 200 points wide; signatures, through AddSignaturePlacement, at 160.
        if (path != null) AddImagePlacement(path, 200);
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task AddSignature()
    {
        var path = await PickOpenAsync(Strings.SignatureSelectFileTitle, "*.png", "*.jpg", "*.jpeg");
        if (path != null) AddSignaturePlacement(new SignaturePlacementRequest(path));
    }

    public void AddSignaturePlacement(SignaturePlacementRequest request)
    {
        AddImagePlacement(request.ImagePath, 160);
        StatusMessage = Strings.SignatureAddedStatus;
    }

    /// <summary>The image at most maxWidth points wide, centred on the current page.</summary>
    public void AddImagePlacement(string path, double maxWidth)
    {
        try
        {
            using var image = XImage.FromFile(path);
            // The scale is never above 1, so small images keep their size. An 800-point-wide image
            // with a maximum of 200 gets a scale of 0.25.
            double scale = Math.Min(1, maxWidth / image.PointWidth);
            double width = image.PointWidth * scale, height = image.PointHeight * scale;
            AddPlacement(new PlacementModel
            {
                ImagePath = path, Width = width, Height = height,
                X = Math.Max(0, (PagePointWidth - width) / 2), Y = Math.Max(0, (PagePointHeight - height) / 2),
            });
        }
        catch (Exception ex)
        {
            // A load failure adds no placement and is reported in the status line.
            StatusMessage = "Resim eklenemedi: " + ex.Message;
        }
    }

    private void AddPlacement(PlacementModel placement)
    {
        // Selecting the new placement triggers OnSelectedPlacementChanged, which rebuilds the view
        // list.
        placement.PageIndex = CurrentPageIndex;
        Document!.Placements.Add(placement);
        SelectedPlacement = placement;
    }

    /// <summary>
    /// When placements overlap, the last one in the list, added latest, is the one found.
    /// </summary>
    public PlacementModel? PlacementAt(Point point) =>
        Document?.Placements.LastOrDefault(p => p.PageIndex == CurrentPageIndex &&
            new Rect(p.X, p.Y, p.Width, p.Height).Contains(point));

    public void MovePlacement(PlacementModel placement, double x, double y)
    {
        placement.X = x;
        placement.Y = y;
        RefreshCurrentPagePlacements();
    }

    public void ResizePlacement(PlacementModel placement, double width, double height)
    {
        // Neither side can shrink below 8 points.
        placement.Width = Math.Max(8, width);
        placement.Height = Math.Max(8, height);
        RefreshCurrentPagePlacements();
    }

    private void RemovePlacement(PlacementModel placement)
    {
        Document!.Placements.Remove(placement);
        if (SelectedPlacement == placement) SelectedPlacement = null;
        RefreshCurrentPagePlacements();
    }

    /// <summary>Delete key: the selected placement, or else the current page; a focused text box keeps Delete for its text.</summary>
    [RelayCommand(CanExecute = nameof(CanSmartDelete))]
    private void SmartDelete()
    {
        // A selected placement is deleted first; otherwise the page is deleted, but only when
        // CanDeletePage allows it.
        if (SelectedPlacement != null)
            RemovePlacement(SelectedPlacement);
        else if (CanDeletePage)
            DeletePage();
    }

    /// <summary>
    /// While a TextBox has focus the command is disabled, so the Delete key edits text instead.
    /// </summary>
    private bool CanSmartDelete => HasDocument && Owner?.FocusManager?.GetFocusedElement() is not TextBox;

    /// <summary>
    /// A change of selection rebuilds the list so each item's IsSelected flag is current.
    /// </summary>
    partial void OnSelectedPlacementChanged(PlacementModel? value) => RefreshCurrentPagePlacements();

    private void RefreshCurrentPagePlacements()
    {
        // PlacementView is an immutable record, so the list is rebuilt from scratch rather than
        // updated in place.
        CurrentPagePlacements.Clear();
        if (Document == null) return;
        foreach (var p in Document.Placements.Where(p => p.PageIndex == CurrentPageIndex))
            CurrentPagePlacements.Add(new PlacementView(p, p.ImagePath == null ? null : PlacementImage(p.ImagePath), p == SelectedPlacement));
    }

    private Bitmap PlacementImage(string path)
    {
        if (!_placementImages.TryGetValue(path, out var image))
            _placementImages[path] = image = new Bitmap(path);
        return image;
    }

    /// <summary>
    /// The area of the current page as shown, placements included, at the zoom, as a PNG on the
    /// clipboard; returns the PNG and ends screenshot mode. An area with no pixels copies nothing.
    /// </summary>
    public async Task<byte[]?> CaptureScreenshotAsync(Rect area)
    {
        try
        {
            // The document, page index and zoom are read on the UI thread before the background
            // render. The bytes come from the temporary copy, so the capture shows what a save
            // would produce.
            var (content, index, zoom) = (File.ReadAllBytes(SaveTemporaryCopy()), CurrentPageIndex, ZoomLevel);
            var png = await Task.Run(() =>
            {
                using var page = PageRenderer.Render(content, index, zoom);
                // The area is scaled by the zoom, truncated to whole pixels and clipped to the
                // page bitmap. At zoom 1.5, the area (10, 10, 100 x 50) gives pixels (15, 15) to
                // (165, 90).
                var pixels = SKRectI.Intersect(new SKRectI((int)(area.X * zoom), (int)(area.Y * zoom), (int)(area.Right * zoom), (int)(area.Bottom * zoom)), new SKRectI(0, 0, page.Width, page.Height));
                if (pixels.Width <= 0 || pixels.Height <= 0) return null;
                using var part = new SKBitmap(pixels.Width, pixels.Height);
                page.ExtractSubset(part, pixels);
                using var data = part.Encode(SKEncodedImageFormat.Png, 100);
                return data.ToArray();
            });
            // An empty area leaves the clipboard and screenshot mode untouched.
            if (png == null) return null;
            var data = new DataObject();
            data.Set("image/png", png);
            await Owner!.Clipboard!.SetDataObjectAsync(data);
            IsScreenshotMode = false;
            StatusMessage = "Ekran görüntüsü panoya kopyalandı";
            return png;
        }
        catch (Exception ex)
        {
            // Any failure is reported in the status line, returns null and leaves screenshot mode
            // on.
            StatusMessage = Strings.CopyFailed + " " + ex.Message;
            return null;
        }
    }
}
