/*
 * Copies extracted PDF text to the clipboard and runs a text search across every page, keeping the
 * hits and an active-hit index in shared fields. Editing SearchQuery starts SearchAsync, which
 * runs PdfTextService.Search off the UI thread and drops the results if the query changed
 * meanwhile. NextHit and PreviousHit choose a hit relative to the active one or to the current
 * page, and GoToHit moves to that hit's page. RefreshSearchHitOverlay rebuilds SearchHitRects from
 * the hits on the current page and marks the active one.
 */
using System.Collections.ObjectModel;
using Avalonia;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxmeTo.Services;

namespace IxmeTo.ViewModels;

/// <summary>
/// One rectangle to draw over a hit on the shown page; IsActive marks the hit that next and
/// previous move from.
/// </summary>
public sealed record SearchHitView(Rect Bounds, bool IsActive);

/// <summary>
/// Copying text to the clipboard and searching, with text read by PdfPig from Content.
/// </summary>
public sealed partial class MainWindowViewModel
{
    private List<SearchHit> _searchHits = new();
    /// <summary>
    /// Index into _searchHits of the active hit, or -1 when there is none; every search resets it.
    /// </summary>
    private int _activeHit = -1;

    [ObservableProperty] private bool _isSearchOpen;
    [ObservableProperty] private string _searchQuery = string.Empty;
    [ObservableProperty] private string _searchStatus = string.Empty;

    /// <summary>
    /// Holds only the hits on CurrentPageIndex and is rebuilt from scratch on each refresh.
    /// </summary>
    public ObservableCollection<SearchHitView> SearchHitRects { get; } = new();

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private Task CopyCurrentPageText() =>
        CopyTextAsync(() => PdfTextService.GetPageText(Document!.Content, CurrentPageIndex), Strings.CopyPageTextDone);

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private Task CopyDocumentText() =>
        CopyTextAsync(() => PdfTextService.GetDocumentText(Document!.Content), Strings.CopyDocumentTextDone);

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private Task CopyCurrentPageTable() =>
        CopyTextAsync(() => PdfTextService.GetPageText(Document!.Content, CurrentPageIndex, asTable: true), Strings.CopyPageTableDone);

    /// <summary>
    /// The reader runs on the calling thread. Blank or whitespace-only text sets CopyNoText and
    /// leaves the clipboard untouched. Any exception from reading or from the clipboard, including
    /// a missing owner or clipboard, ends as CopyFailed.
    /// </summary>
    private async Task CopyTextAsync(Func<string> read, string done)
    {
        try
        {
            string text = read();
            if (string.IsNullOrWhiteSpace(text))
            {
                StatusMessage = Strings.CopyNoText;
                return;
            }
            await Owner!.Clipboard!.SetTextAsync(text);
            StatusMessage = done;
        }
        catch
        {
            StatusMessage = Strings.CopyFailed;
        }
    }

    /// <summary>Raised also when the bar is open already, so that the window puts the cursor in the search box.</summary>
    [RelayCommand]
    private void OpenSearch()
    {
        IsSearchOpen = HasDocument;
        // The generated setter raises nothing when the value is unchanged, so the notice is raised
        // here by hand.
        OnPropertyChanged(nameof(IsSearchOpen));
    }

    /// <summary>
    /// Clearing SearchQuery goes through OnSearchQueryChanged, so the search restarts with an empty
    /// query and empties the hits and the overlay.
    /// </summary>
    private void CloseSearch()
    {
        IsSearchOpen = false;
        SearchQuery = string.Empty;
    }

    partial void OnSearchQueryChanged(string value) => _ = SearchAsync();

    /// <summary>Searches every page; the first hit, or else the current page's first, becomes the active one.</summary>
    public async Task SearchAsync(bool goToFirstHit = true)
    {
        string query = SearchQuery;
        _searchHits = new();
        _activeHit = -1;
        SearchStatus = string.Empty;
        RefreshSearchHitOverlay();
        if (Document == null || string.IsNullOrWhiteSpace(query)) return;

        SearchStatus = Strings.Searching;
        var content = Document.Content;
        var hits = await Task.Run(() => PdfTextService.Search(content, query));
        // A newer keystroke replaced the query while this search ran. That keystroke's own search
        // owns the results, so these are dropped.
        if (query != SearchQuery) return;
        // A null result means the document has no extractable text. It is stored as an empty list
        // so the hit methods see no hits.
        _searchHits = hits ?? new();
        SearchStatus = hits == null ? Strings.SearchNoText
            : hits.Count == 0 ? Strings.SearchNotFound
            : $"{hits.Count} {Strings.SearchMatchesSuffix}";
        if (_searchHits.Count == 0) return;
        if (goToFirstHit) GoToHit(0);
        else UpdateActiveHit();
    }

    /// <summary>From the active hit, or from the current page when the active hit is on another.</summary>
    [RelayCommand]
    private void NextHit()
    {
        if (_searchHits.Count == 0) return;
        // Example: hits on pages 0, 2 and 5, page 3 shown and no active hit there. FindIndex gives
        // 2, the hit on page 5. With page 6 shown it gives -1, which wraps to 0.
        int next = ActiveHitShown ? _activeHit + 1 : _searchHits.FindIndex(hit => hit.PageIndex >= CurrentPageIndex);
        GoToHit(next < 0 ? 0 : next % _searchHits.Count);
    }

    [RelayCommand]
    private void PreviousHit()
    {
        if (_searchHits.Count == 0) return;
        // When no hit lies on or before the current page, or the active hit is the first, this
        // wraps to the last hit.
        int previous = ActiveHitShown ? _activeHit - 1 : _searchHits.FindLastIndex(hit => hit.PageIndex <= CurrentPageIndex);
        GoToHit(previous < 0 ? _searchHits.Count - 1 : previous);
    }

    private bool ActiveHitShown => _activeHit >= 0 && _searchHits[_activeHit].PageIndex == CurrentPageIndex;

    private void GoToHit(int index)
    {
        // Set before CurrentPageIndex changes, so the index is already current during that change.
        // The overlay is refreshed directly only when the hit is on the page already shown.
        _activeHit = index;
        if (CurrentPageIndex != _searchHits[index].PageIndex)
            CurrentPageIndex = _searchHits[index].PageIndex;
        else
            RefreshSearchHitOverlay();
    }

    private void RefreshSearchHitOverlay()
    {
        SearchHitRects.Clear();
        for (int i = 0; i < _searchHits.Count; i++)
            if (_searchHits[i].PageIndex == CurrentPageIndex)
                SearchHitRects.Add(new SearchHitView(_searchHits[i].Bounds, i == _activeHit));
    }

    /// <summary>Keeps the active hit on the current page: the page's first hit when it is not.</summary>
    private void UpdateActiveHit()
    {
        if (ActiveHitShown) return;
        int first = _searchHits.FindIndex(hit => hit.PageIndex == CurrentPageIndex);
        if (first < 0) return;
        _activeHit = first;
        RefreshSearchHitOverlay();
    }
}
