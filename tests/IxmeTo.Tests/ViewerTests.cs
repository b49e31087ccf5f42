/*
 * Tests for viewing. Opening must set the page count, label, title and size, and rendering must
 * follow the zoom. Navigation and zoom must keep to their ranges, and zoom must keep the page in
 * view in a shown window. A file that is not a PDF must be refused without losing the open
 * document. OpenThreePages uses three page sizes in points: 300 by 400, 595 by 842 and 842 by 595.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using IxmeTo.ViewModels;
using Xunit;

namespace IxmeTo.Tests;

public class ViewerTests
{
    private static (MainWindowViewModel Vm, string Path) OpenThreePages()
    {
        var vm = new MainWindowViewModel();
        string path = TestApp.MakePdf(TestApp.TempFolder(), ["one", "two", "three"], [(300, 400), (595, 842), (842, 595)]);
        vm.OpenFile(path);
        return (vm, path);
    }

    [AvaloniaFact]
    public async Task OpenShowsPagesTitleAndRendersAtZoom()
    {
        var (vm, path) = OpenThreePages();
        Assert.Equal(3, vm.PageCount);
        Assert.Equal("1 / 3", vm.PageLabel);
        Assert.Equal("IxmeTo - " + Path.GetFileName(path), vm.Title);
        Assert.Equal((300, 400), (vm.PageWidth, vm.PageHeight));

        await vm.RenderCurrentPageAsync();
        // At zoom 1 a 300 by 400 point page renders at 300 by 400 pixels, and at zoom 2 at twice
        // that.
        Assert.Equal(new Avalonia.PixelSize(300, 400), vm.CurrentPageImage!.PixelSize);
        vm.ZoomLevel = 2;
        await vm.RenderCurrentPageAsync();
        Assert.Equal(new Avalonia.PixelSize(600, 800), vm.CurrentPageImage!.PixelSize);
        Assert.Equal("200%", vm.ZoomLabel);

        vm.CloseDocumentCommand.Execute(null);
        Assert.True(vm.HasNoDocument);
    }

    [AvaloniaFact]
    public void NavigationStopsAtBothEndsAndClampsOutOfRange()
    {
        var (vm, _) = OpenThreePages();
        Assert.False(vm.PrevPageCommand.CanExecute(null));
        Assert.False(vm.FirstPageCommand.CanExecute(null));
        vm.NextPageCommand.Execute(null);
        Assert.Equal("2 / 3", vm.PageLabel);
        // On the second page, the previous page is 300 wide, and its work area adds 48 to that.
        Assert.Equal(300 + 48, vm.PreviousPageWorkAreaWidth);
        vm.LastPageCommand.Execute(null);
        Assert.Equal(2, vm.CurrentPageIndex);
        Assert.False(vm.NextPageCommand.CanExecute(null));
        Assert.False(vm.HasNextPage);

        // Neither 7 nor -1 changes the index, which stays at 2.
        vm.CurrentPageIndex = 7;
        Assert.Equal(2, vm.CurrentPageIndex);
        vm.CurrentPageIndex = -1;
        Assert.Equal(2, vm.CurrentPageIndex);
    }

    [AvaloniaFact]
    public void ZoomStepsStayInRangeAndFitFillsViewport()
    {
        var (vm, _) = OpenThreePages();
        for (int i = 0; i < 20; i++) vm.ZoomInCommand.Execute(null);
        // Twenty steps reach the limits 4 and 0.25 and stay there.
        Assert.Equal(4, vm.ZoomLevel);
        for (int i = 0; i < 20; i++) vm.ZoomOutCommand.Execute(null);
        Assert.Equal(0.25, vm.ZoomLevel);

        vm.ViewportWidth = 600;
        vm.ViewportHeight = 600;
        vm.ZoomFitCommand.Execute(null);
        // Fit takes the smaller ratio of viewport to page: 600/300 = 2 and 600/400 = 1.5, so the
        // zoom is 1.5.
        Assert.Equal(1.5, vm.ZoomLevel);

        vm.NextPageCommand.Execute(null);
        var changed = new List<string?>();
        vm.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        vm.ZoomInCommand.Execute(null);
        // Zooming must also report the neighbour page sizes that depend on it.
        Assert.Contains(nameof(vm.PreviousPageWorkAreaWidth), changed);
        Assert.Contains(nameof(vm.NextPageHeight), changed);
    }

    [AvaloniaFact]
    public void ZoomKeepsTheCurrentPageInView()
    {
        var (vm, window) = TestApp.ShowWindow(TestApp.MakePdf(TestApp.TempFolder(), ["one", "two"]));
        vm.NextPageCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();
        vm.ZoomLevel = 4;
        Dispatcher.UIThread.RunJobs();
        // After zooming on the second page, the scroller's top offset equals the page view's top,
        // so that page stays at the top of the view.
        Assert.Equal(window.FindControl<Control>("PageView")!.Bounds.Y, window.FindControl<ScrollViewer>("PageScroller")!.Offset.Y);
    }

    [AvaloniaFact]
    public void NonPdfIsRefusedAndDocumentKept()
    {
        var (vm, _) = OpenThreePages();
        var document = vm.Document;
        string bogus = Path.Combine(TestApp.TempFolder(), "bogus.pdf");
        File.WriteAllText(bogus, "not a pdf");
        vm.OpenFile(bogus);
        // After the failed open, the earlier document is still the same instance.
        Assert.Same(document, vm.Document);
        Assert.Contains("açılamadı", vm.StatusMessage);
    }
}
