/*
 * Tests for placements, the text, date and signature items laid on a page. Saved copies are read
 * back through PdfPig to check that each item lands where the view model put it. The tests also
 * check that deletion removes a placement before a page, and that only the current page's
 * placements are listed for drawing. OpenTwo gives two empty pages of 595 by 842 points, so a
 * saved PDF holds no words or images except the ones under test.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using IxmeTo.ViewModels;
using IxmeTo.Views;
using Xunit;

namespace IxmeTo.Tests;

public class PlacementTests
{
    private static (MainWindowViewModel Vm, string Folder) OpenTwo()
    {
        string folder = TestApp.TempFolder();
        var vm = new MainWindowViewModel();
        vm.OpenFile(TestApp.MakePdf(folder, ["", ""]));
        return (vm, folder);
    }

    private static string Save(MainWindowViewModel vm, string folder)
    {
        // A fresh file name per save keeps copies from the same test apart.
        string saved = Path.Combine(folder, $"saved{Guid.NewGuid():N}.pdf");
        vm.SaveDocumentAs(saved);
        return saved;
    }

    [AvaloniaFact]
    public void TextPlacementIsWrittenAtItsPosition()
    {
        var (vm, folder) = OpenTwo();
        vm.AddTextCommand.Execute(null);
        // Empty text adds no placement.
        vm.AddTextPlacement(new Point(100, 200), "");
        Assert.Empty(vm.Document!.Placements);
        vm.AddTextPlacement(new Point(100, 200), "MERHABADUNYA");
        double right = 100 + vm.Document.Placements.Single().Width;

        using var doc = UglyToad.PdfPig.PdfDocument.Open(Save(vm, folder));
        var word = Assert.Single(doc.GetPage(1).GetWords());
        Assert.Equal("MERHABADUNYA", word.Text);
        Assert.InRange(word.BoundingBox.Left, 99, 104);
        Assert.InRange(right - word.BoundingBox.Right, 0, 3);
        // PDF coordinates grow upward from the page bottom, so 842 minus the word's bottom is its
        // distance from the top. For a placement at y 200, that distance is expected within a few
        // points of 200.
        Assert.InRange(842 - word.BoundingBox.Bottom, 188, 212);
    }

    [AvaloniaFact]
    public void MovedAndResizedSignatureIsWrittenThere()
    {
        var (vm, folder) = OpenTwo();
        vm.AddSignaturePlacement(new SignaturePlacementRequest(TestApp.MakePng(folder, 400, 200)));
        Assert.Equal(vm.Strings.SignatureAddedStatus, vm.StatusMessage);
        var placement = vm.Document!.Placements.Single();
        // A 400 by 200 image is placed 160 wide.
        Assert.Equal(160, placement.Width);
        vm.MovePlacement(placement, 300, 400);
        vm.ResizePlacement(placement, 50, 25);

        using var doc = UglyToad.PdfPig.PdfDocument.Open(Save(vm, folder));
        var image = Assert.Single(doc.GetPage(1).GetImages()).Bounds;
        // After moving to 300, 400 and resizing to 50 by 25, the image bottom is 842 - (400 + 25)
        // = 417 in PDF coordinates.
        Assert.Equal((300, 842 - 425, 50, 25), (Math.Round(image.Left), Math.Round(image.Bottom), Math.Round(image.Width), Math.Round(image.Height)));
        Assert.Empty(doc.GetPage(2).GetImages());
    }

    [AvaloniaFact]
    public void SmartDeleteRemovesSelectionOrElseThePage()
    {
        var (vm, _) = OpenTwo();
        vm.AddDateCommand.Execute(null);
        Assert.Equal(DateTime.Now.ToString("dd.MM.yyyy"), vm.Document!.Placements.Single().Text);
        // The first delete removes the freshly added date. With no placement left, the second
        // delete removes the current page.
        vm.SmartDeleteCommand.Execute(null);
        Assert.Empty(vm.Document.Placements);
        Assert.Equal(2, vm.PageCount);
        vm.SmartDeleteCommand.Execute(null);
        Assert.Equal(1, vm.PageCount);
    }

    [AvaloniaFact]
    public void DeleteInATextBoxEditsTheTextNotThePage()
    {
        var (vm, window) = TestApp.ShowWindow(TestApp.MakePdf(TestApp.TempFolder(), ["", ""]));
        vm.OpenSearchCommand.Execute(null);
        var box = window.FindControl<TextBox>("SearchBox")!;
        (box.Text, box.CaretIndex) = ("abc", 0);
        window.UpdateLayout();
        box.Focus();
        window.KeyPress(Key.Delete, RawInputModifiers.None, PhysicalKey.Delete, null);
        // With the caret at 0, Delete removes the first character of the search box and leaves
        // both pages.
        Assert.Equal(("bc", 2), (vm.SearchQuery, vm.PageCount));

        // Clicking on the page surface moves focus off the search box, so the same key now deletes
        // a page.
        var page = window.FindControl<Control>("PageSurface")!.TranslatePoint(new Point(300, 100), window)!.Value;
        window.MouseDown(page, MouseButton.Left);
        window.MouseUp(page, MouseButton.Left);
        window.KeyPress(Key.Delete, RawInputModifiers.None, PhysicalKey.Delete, null);
        Assert.Equal(1, vm.PageCount);
        vm.OpenSearchCommand.Execute(null); // Ctrl+F with the bar open
        // Running the queued dispatcher jobs lets the refocus happen before the check.
        Dispatcher.UIThread.RunJobs();
        Assert.True(box.IsFocused);
    }

    [AvaloniaFact]
    public void OnlyTheCurrentPagesPlacementsAreDrawn()
    {
        var (vm, _) = OpenTwo();
        vm.AddTextPlacement(new Point(50, 50), "ilk");
        // A text placement on the first page appears only while that page is shown.
        Assert.Single(vm.CurrentPagePlacements);
        vm.NextPageCommand.Execute(null);
        Assert.Empty(vm.CurrentPagePlacements);
        vm.PrevPageCommand.Execute(null);
        Assert.Equal("ilk", Assert.Single(vm.CurrentPagePlacements).Model.Text);
    }
}
