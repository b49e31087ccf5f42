/*
 * Checks the annotation tools end to end through MainWindowViewModel. Each mark is made on a blank
 * PDF and the document is saved. The first page is then rendered at zoom 1, and its non-white
 * pixels are counted inside and outside the area where the mark belongs. Other tests cover the
 * eraser, mutually exclusive modes, rejection of empty text, and copying a dragged screenshot area
 * to the clipboard.
 */
using Avalonia;
using Avalonia.Headless.XUnit;
using IxmeTo.Services;
using IxmeTo.ViewModels;
using SkiaSharp;
using Xunit;

namespace IxmeTo.Tests;

public class AnnotationTests
{
    private static MainWindowViewModel OpenBlank()
    {
        var vm = new MainWindowViewModel();
        // One page with no text, so every non-white pixel after saving comes from the marks.
        vm.OpenFile(TestApp.MakePdf(TestApp.TempFolder(), [""]));
        return vm;
    }

    /// <summary>Non-white pixels of the saved first page inside and outside an area, at zoom 1.</summary>
    private static (int Inside, int Outside) InkAfterSave(MainWindowViewModel vm, SKRectI area)
    {
        string saved = Path.Combine(TestApp.TempFolder(), "saved.pdf");
        vm.SaveDocumentAs(saved);
        using var page = PageRenderer.Render(File.ReadAllBytes(saved), 0, 1);
        int inside = 0, outside = 0;
        for (int x = 0; x < page.Width; x++)
            for (int y = 0; y < page.Height; y++)
                if (page.GetPixel(x, y) != SKColors.White)
                {
                    // The expected area is widened by 6 pixels on each side, so ink at its edges
                    // still counts as inside.
                    if (SKRectI.Inflate(area, 6, 6).Contains(x, y)) inside++;
                    else outside++;
                }
        return (inside, outside);
    }

    /// <summary>On a rotated page the points are those of the page as shown.</summary>
    [AvaloniaTheory, InlineData(false), InlineData(true)]
    public async Task EachMarkIsDrawnWhereItWasMade(bool rotated)
    {
        Point[] drag = [new(100, 100), new(150, 130), new(200, 160)];
        SKRectI dragged = new(100, 100, 200, 160);
        // Width of the page as shown: 595, or 842 after a quarter turn, so the date area follows
        // the top-right corner.
        int width = rotated ? 842 : 595;
        var marks = new (string Name, Func<MainWindowViewModel, Task> Make, SKRectI Area)[]
        {
            ("highlight", vm => { vm.IsHighlightMode = true; return vm.PageDraggedAsync(drag); }, dragged),
            ("rectangle", vm => { vm.SetDrawingShapeCommand.Execute("Rectangle"); return vm.PageDraggedAsync(drag); }, dragged),
            ("ellipse", vm => { vm.SetDrawingShapeCommand.Execute("Ellipse"); return vm.PageDraggedAsync(drag); }, dragged),
            ("line", vm => { vm.SetDrawingShapeCommand.Execute("Line"); return vm.PageDraggedAsync(drag); }, dragged),
            ("pencil", vm => { vm.IsPencilMode = true; return vm.PageDraggedAsync(drag); }, dragged),
            ("callout", vm => { vm.AddCallout(new Point(100, 130), "Bak"); return Task.CompletedTask; }, new(100, 95, 304, 165)),
            ("comment", vm => { vm.AddComment(new Point(100, 100), "Not"); return Task.CompletedTask; }, new(100, 100, 122, 122)),
            ("text", vm => { vm.AddTextPlacement(new Point(100, 130), "Metin"); return Task.CompletedTask; }, new(100, 118, 150, 142)),
            ("date", vm => { vm.AddDateCommand.Execute(null); return Task.CompletedTask; }, new(width - 130, 30, width - 30, 50)),
        };
        // Each mark gets its own freshly opened document, so no ink from an earlier mark reaches
        // the count.
        foreach (var (name, make, area) in marks)
        {
            var vm = OpenBlank();
            if (rotated) vm.RotatePageCommand.Execute(null);
            await make(vm);
            var (inside, outside) = InkAfterSave(vm, area);
            Assert.True(inside > 50, $"{name}: {inside} pixels inside");
            // Any pixel outside the widened area fails the mark, which catches a mark placed or
            // turned wrongly.
            Assert.True(outside == 0, $"{name}: {outside} pixels outside");
        }
        if (!rotated) return;
        // A highlight made before Ctrl+R stays over its text: all ink is in the turned area.
        var before = new MainWindowViewModel();
        before.OpenFile(TestApp.MakePdf(TestApp.TempFolder(), ["ALPHA"]));
        before.IsHighlightMode = true;
        await before.PageDraggedAsync([new(66, 84), new(118, 106)]);
        before.RotatePageCommand.Execute(null);
        // The drag spans x 66 to 118 and y 84 to 106. After the quarter turn a point (x, y) lands
        // at (842 - y, x), giving x 736 to 758 and y 66 to 118.
        var (ink, stray) = InkAfterSave(before, new(842 - 106, 66, 842 - 84, 118));
        Assert.True(ink > 50 && stray == 0, $"{ink} pixels inside, {stray} outside");
    }

    [AvaloniaFact]
    public void EraserRemovesOnlyTheAnnotationUnderThePoint()
    {
        var vm = OpenBlank();
        vm.AddComment(new Point(50, 50), "ilk");
        vm.AddCallout(new Point(100, 300), "ikinci");
        vm.IsEraserMode = true;
        vm.EraseAt(new Point(60, 60));
        // The comment at (50, 50) is hit at (60, 60), inside the 22-point square it draws; the
        // callout stays.
        Assert.Equal("ikinci", Assert.Single(vm.Document!.Annotations).Text);
        // A point with no annotation under it removes nothing.
        vm.EraseAt(new Point(10, 700));
        Assert.Single(vm.Document.Annotations);
    }

    [AvaloniaFact]
    public void ModesAreExclusiveAndEmptyTextAddsNothing()
    {
        var vm = OpenBlank();
        vm.IsHighlightMode = true;
        vm.IsPencilMode = true;
        Assert.False(vm.IsHighlightMode);
        vm.SetDrawingShapeCommand.Execute("Ellipse");
        Assert.False(vm.IsPencilMode);
        // Choosing a shape reports it in the status message, here in Turkish.
        Assert.Contains("Elips", vm.StatusMessage);
        vm.EscapeCommand.Execute(null);
        Assert.False(vm.IsDrawingMode);

        // Whitespace-only and empty texts both add nothing.
        vm.AddCallout(new Point(10, 10), " ");
        vm.AddComment(new Point(10, 10), "");
        Assert.Empty(vm.Document!.Annotations);
    }

    [AvaloniaFact]
    public async Task ScreenshotPutsTheDraggedAreaOnTheClipboard()
    {
        var (vm, window) = TestApp.ShowWindow(TestApp.MakePdf(TestApp.TempFolder(), [""]));
        vm.AddTextPlacement(new Point(60, 80), "Metin");
        vm.ZoomLevel = 2;
        vm.ToggleScreenshotModeCommand.Execute(null);
        // A zero-height rectangle gives null and keeps screenshot mode on, with no failure
        // message.
        Assert.Null(await vm.CaptureScreenshotAsync(new Rect(50, 60, 100, 0)));
        Assert.True(vm.IsScreenshotMode);
        Assert.DoesNotContain(vm.Strings.CopyFailed, vm.StatusMessage);
        // A 100 by 40 point drag at zoom 2 should give a 200 by 80 pixel image. The text placed at
        // (60, 80) lies inside it, so some pixels are dark.
        await vm.PageDraggedAsync([new Point(50, 60), new Point(150, 100)]);

        var png = (byte[])(await window.Clipboard!.GetDataAsync("image/png"))!;
        using var image = SKBitmap.Decode(png);
        Assert.Equal((200, 80), (image.Width, image.Height));
        Assert.Contains(image.Pixels, pixel => pixel.Red < 100);
        // The mode turns itself off after one capture.
        Assert.False(vm.IsScreenshotMode);
    }
}
