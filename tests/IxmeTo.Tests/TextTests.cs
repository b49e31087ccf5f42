/*
 * Tests for copying page and document text to the clipboard, and for search. They use MakePdf
 * pages whose lines and tab-separated cells come back as words in rows and columns. They check the
 * copy formats and status messages, Turkish case folding, and wrapping between hits across pages.
 * They also check how hits follow the shown page and page deletion.
 */
using Avalonia.Headless.XUnit;
using IxmeTo.ViewModels;
using Xunit;

namespace IxmeTo.Tests;

public class TextTests
{
    [AvaloniaFact]
    public async Task CopyCommandsPutTheTextOnTheClipboard()
    {
        string pdf = TestApp.MakePdf(TestApp.TempFolder(), ["Ad\tSoyad\nAli\tVeli", "ikinci sayfa"]);
        var (vm, window) = TestApp.ShowWindow(pdf);

        await vm.CopyCurrentPageTextCommand.ExecuteAsync(null);
        // Plain page text turns each tab gap into a space but keeps the line break. The table copy
        // below keeps the tabs.
        Assert.Equal("Ad Soyad\nAli Veli", await window.Clipboard!.GetTextAsync());
        Assert.Equal(vm.Strings.CopyPageTextDone, vm.StatusMessage);

        await vm.CopyCurrentPageTableCommand.ExecuteAsync(null);
        Assert.Equal("Ad\tSoyad\nAli\tVeli", await window.Clipboard.GetTextAsync());

        await vm.CopyDocumentTextCommand.ExecuteAsync(null);
        // Pages are joined by an empty line.
        Assert.Equal("Ad Soyad\nAli Veli\n\nikinci sayfa", await window.Clipboard.GetTextAsync());
        Assert.Equal(vm.Strings.CopyDocumentTextDone, vm.StatusMessage);
    }

    [AvaloniaFact]
    public async Task PageWithoutTextGivesCopyNoText()
    {
        var (vm, _) = TestApp.ShowWindow(TestApp.MakePdf(TestApp.TempFolder(), [""]));
        await vm.CopyCurrentPageTextCommand.ExecuteAsync(null);
        Assert.Equal(vm.Strings.CopyNoText, vm.StatusMessage);
    }

    [AvaloniaFact]
    public async Task SearchFollowsTurkishCaseAndWrapsAcrossPages()
    {
        var vm = new MainWindowViewModel();
        vm.OpenFile(TestApp.MakePdf(TestApp.TempFolder(), ["İstanbul ve IRMAK", "istanbul", "Istanbul"]));
        vm.OpenSearchCommand.Execute(null);
        vm.SearchQuery = "istanbul";
        await vm.SearchAsync();
        // Turkish folding makes "İ" match "i" but not "I", which folds to "ı", so only the first
        // two pages count.
        Assert.Equal("2 " + vm.Strings.SearchMatchesSuffix, vm.SearchStatus);
        Assert.Equal(0, vm.CurrentPageIndex);
        Assert.True(Assert.Single(vm.SearchHitRects).IsActive);

        // Stepping goes from page 0 to 1 and then wraps back to 0, and previous wraps to 1.
        vm.NextHitCommand.Execute(null);
        Assert.Equal(1, vm.CurrentPageIndex);
        vm.NextHitCommand.Execute(null);
        Assert.Equal(0, vm.CurrentPageIndex);
        vm.PreviousHitCommand.Execute(null);
        Assert.Equal(1, vm.CurrentPageIndex);

        vm.SearchQuery = "ırmak";
        await vm.SearchAsync();
        Assert.Equal("1 " + vm.Strings.SearchMatchesSuffix, vm.SearchStatus);
        vm.SearchQuery = "yok";
        await vm.SearchAsync();
        Assert.Equal(vm.Strings.SearchNotFound, vm.SearchStatus);
        vm.EscapeCommand.Execute(null);
        Assert.False(vm.IsSearchOpen);
        Assert.Empty(vm.SearchHitRects);
    }

    [AvaloniaFact]
    public async Task HitsStepFromTheShownPageAndFollowPageEdits()
    {
        var vm = new MainWindowViewModel();
        vm.OpenFile(TestApp.MakePdf(TestApp.TempFolder(), ["istanbul istanbul", "yok", "istanbul", "istanbul"]));
        vm.OpenSearchCommand.Execute(null);
        vm.SearchQuery = "istanbul";
        await vm.SearchAsync();
        vm.NextPageCommand.Execute(null);
        // Hits are stepped from the shown page: from page 1, which has none, the next hit is on
        // page 2.
        vm.NextHitCommand.Execute(null);
        Assert.Equal(2, vm.CurrentPageIndex);
        vm.LastPageCommand.Execute(null);
        vm.CurrentPageIndex = 1;
        vm.PreviousHitCommand.Execute(null);
        Assert.Equal(0, vm.CurrentPageIndex);

        // Deleting page 0 reruns the search in the background. The loop waits up to 100 times 20
        // ms for the new count, which is two once the page with two hits is gone.
        vm.DeletePageCommand.Execute(null);
        string two = "2 " + vm.Strings.SearchMatchesSuffix;
        for (int i = 0; i < 100 && vm.SearchStatus != two; i++) await Task.Delay(20);
        Assert.Equal((two, 0), (vm.SearchStatus, vm.CurrentPageIndex));
        // The shown page now holds no hits, so no rects are drawn, and the next hit moves to page
        // 1.
        Assert.Empty(vm.SearchHitRects);
        vm.NextHitCommand.Execute(null);
        Assert.Equal(1, vm.CurrentPageIndex);
    }

    [AvaloniaFact]
    public async Task SearchInPdfWithoutTextSaysSo()
    {
        var vm = new MainWindowViewModel();
        vm.OpenFile(TestApp.MakePdf(TestApp.TempFolder(), ["", ""]));
        vm.SearchQuery = "a";
        await vm.SearchAsync();
        Assert.Equal(vm.Strings.SearchNoText, vm.SearchStatus);
    }
}
