/*
 * Holds the open document and turns it into what the main window shows: page sizes, rendered
 * bitmaps for the current page and its two neighbours, thumbnails, zoom, theme and language. Page
 * sizes and the annotated display bytes are cached against the exact Content array they were built
 * from, so they are rebuilt on next read once Document.Content is another array. Renders run on a
 * background task and are stamped with a version counter; a result reaches its bitmap property
 * only if no newer render of the same kind started meanwhile. The pickers go through Owner, which
 * must be set before any of them runs.
 */
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxmeTo.Models;
using IxmeTo.Services;
using IxmeTo.Views;

namespace IxmeTo.ViewModels;

/// <summary>
/// A thumbnail keeps its zero-based page index, and Number is the label shown, so index 0 appears
/// as 1.
/// </summary>
public sealed record ThumbnailItem(int Index, Bitmap Image)
{
    public int Number => Index + 1;
}

/// <summary>
/// Document state, page display, navigation, zoom, theme and language; the pickers and dialogs
/// are reached through Owner.
/// </summary>
public sealed partial class MainWindowViewModel
{
    /// <summary>
    /// Zoom stays within 0.25 to 4 and moves by 0.25 per ZoomIn or ZoomOut; WorkAreaMargin is added
    /// to a neighbour page's scaled width when that width decides its work area.
    /// </summary>
    private const double MinZoom = 0.25, MaxZoom = 4, ZoomStep = 0.25, WorkAreaMargin = 48;

    private readonly AnnotationService _annotationService = new();
    private readonly DocumentService _documentService;
    private readonly DigitalSignatureService _signatureService;
    private readonly HllWorkspaceService _workspaceService = new();
    private readonly LocalizationService _localizationService = new();
    private readonly SettingsService _settingsService = new();
    private readonly NewPdfCreationService _creationService = new();
    private int _lastValidPageIndex;
    /// <summary>
    /// Separate counters for the current page, the two neighbour pages and the thumbnails, so a new
    /// render of one kind never discards results of another kind.
    /// </summary>
    private int _renderVersion, _nearbyVersion, _thumbnailVersion;
    /// <summary>
    /// _displayFor and _sizesFor hold the Content array each cache was built from; byte[] compared
    /// with != is compared by reference, so the caches are rebuilt when Document.Content is
    /// replaced by another array.
    /// </summary>
    private byte[]? _displayContent, _displayFor, _sizesFor;
    private List<(double Width, double Height)> _pageSizes = new();

    [ObservableProperty] private PdfDocumentModel? _document;
    /// <summary>
    /// Changing the page makes the four navigation commands re-check their CanExecute, which reads
    /// this index.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(FirstPageCommand), nameof(PrevPageCommand), nameof(NextPageCommand), nameof(LastPageCommand))]
    private int _currentPageIndex;
    [ObservableProperty] private double _zoomLevel = 1;
    [ObservableProperty] private double _viewportWidth;
    [ObservableProperty] private double _viewportHeight;
    [ObservableProperty] private bool _isDarkTheme;
    [ObservableProperty] private string _statusMessage = "Hazır";
    [ObservableProperty] private Bitmap? _currentPageImage;
    [ObservableProperty] private Bitmap? _previousPageImage;
    [ObservableProperty] private Bitmap? _nextPageImage;
    [ObservableProperty] private ObservableCollection<ThumbnailItem> _thumbnails = new();

    public MainWindowViewModel()
    {
        // DocumentService is built on the shared AnnotationService and the signature service on
        // DocumentService, so the three must be created in this order.
        _documentService = new DocumentService(_annotationService);
        _signatureService = new DigitalSignatureService(_documentService);
        _localizationService.SetLanguage(_settingsService.Current.Language);
        // Writing the backing field skips the toolkit's generated change notification and hooks,
        // so ApplyTheme is called directly to put the saved theme into effect.
        _isDarkTheme = _settingsService.Current.Theme == "Dark";
        ApplyTheme();
    }

    /// <summary>The main window; pickers, dialogs and the clipboard go through it.</summary>
    public Window? Owner { get; set; }

    public UiStrings Strings => _localizationService.Strings;
    public bool HasDocument => Document != null;
    public bool HasNoDocument => Document == null;
    public int PageCount => Document?.PageCount ?? 0;
    public string Title => Document == null ? "IxmeTo" : $"IxmeTo - {Path.GetFileName(Document.FilePath)}";
    /// <summary>
    /// Page index 0 of a 12-page document gives "1 / 12"; with no document the label is empty.
    /// </summary>
    public string PageLabel => Document == null ? string.Empty : $"{CurrentPageIndex + 1} / {PageCount}";
    /// <summary>
    /// A zoom of 1.25 shows as "125%".
    /// </summary>
    public string ZoomLabel => $"{ZoomLevel * 100:0}%";
    public bool HasPreviousPage => Document != null && CurrentPageIndex > 0;
    public bool HasNextPage => Document != null && CurrentPageIndex < PageCount - 1;
    private bool CanDeletePage => PageCount > 1;

    /// <summary>The current page in points; the page area scales it by ZoomLevel.</summary>
    public double PagePointWidth => PageSize(CurrentPageIndex).Width;
    public double PagePointHeight => PageSize(CurrentPageIndex).Height;
    public double PageWidth => PagePointWidth * ZoomLevel;
    public double PageHeight => PagePointHeight * ZoomLevel;
    public double PreviousPageWidth => PageSize(CurrentPageIndex - 1).Width * ZoomLevel;
    public double PreviousPageHeight => PageSize(CurrentPageIndex - 1).Height * ZoomLevel;
    /// <summary>
    /// The work area is at least the viewport width and wider when the page plus margin needs it:
    /// viewport 800 and a 595-point page at zoom 1.5 give max(800, 892.5 + 48) = 940.5. With no
    /// previous page its width is 0, so the viewport width wins.
    /// </summary>
    public double PreviousPageWorkAreaWidth => Math.Max(ViewportWidth, PreviousPageWidth + WorkAreaMargin);
    public double NextPageWidth => PageSize(CurrentPageIndex + 1).Width * ZoomLevel;
    public double NextPageHeight => PageSize(CurrentPageIndex + 1).Height * ZoomLevel;
    public double NextPageWorkAreaWidth => Math.Max(ViewportWidth, NextPageWidth + WorkAreaMargin);

    /// <summary>
    /// Out-of-range indexes, such as -1 or PageCount asked for by the neighbour properties at
    /// either end, give (0, 0) instead of failing; all page sizes are read in one call and reused
    /// until Document.Content changes.
    /// </summary>
    private (double Width, double Height) PageSize(int index)
    {
        if (Document == null || index < 0 || index >= Document.PageCount) return (0, 0);
        if (_sizesFor != Document.Content)
        {
            _pageSizes = PageRenderer.GetPageSizes(Document.Content);
            _sizesFor = Document.Content;
        }
        return _pageSizes[index];
    }

    /// <summary>Content with the pending annotations drawn, as the page area shows it.</summary>
    private byte[] DisplayContent
    {
        get
        {
            // The annotated copy is built on first read and whenever Content is another array; it
            // is computed on the calling thread, so render methods read it before starting their
            // background task.
            if (_displayFor != Document!.Content)
            {
                _displayContent = PageRenderer.WithAnnotations(Document, _annotationService);
                _displayFor = Document.Content;
            }
            return _displayContent!;
        }
    }

    /// <summary>
    /// The size properties are computed from Document, CurrentPageIndex and ZoomLevel and raise no
    /// notifications of their own, so code that changes the document or its pages calls this to
    /// make bindings read them again.
    /// </summary>
    private void NotifyDisplayChanged()
    {
        OnPropertyChanged(nameof(PagePointWidth));
        OnPropertyChanged(nameof(PagePointHeight));
        OnPropertyChanged(nameof(PageWidth));
        OnPropertyChanged(nameof(PageHeight));
        OnPropertyChanged(nameof(PreviousPageWidth));
        OnPropertyChanged(nameof(PreviousPageHeight));
        OnPropertyChanged(nameof(PreviousPageWorkAreaWidth));
        OnPropertyChanged(nameof(NextPageWidth));
        OnPropertyChanged(nameof(NextPageHeight));
        OnPropertyChanged(nameof(NextPageWorkAreaWidth));
    }

    /// <summary>
    /// Each call takes a new version and the closure reads the counter when the bitmap is ready:
    /// with renders stamped 3 and then 4, if 3 finishes last then 3 != 4 and its image is dropped.
    /// </summary>
    public Task RenderCurrentPageAsync() =>
        RenderAsync(++_renderVersion, () => _renderVersion, CurrentPageIndex, image => CurrentPageImage = image);

    public Task RenderNearbyPagesAsync()
    {
        // Both neighbours share one version, so a later call drops either unfinished result while
        // leaving the current-page render alone.
        int version = ++_nearbyVersion;
        return Task.WhenAll(
            RenderAsync(version, () => _nearbyVersion, CurrentPageIndex - 1, image => PreviousPageImage = image),
            RenderAsync(version, () => _nearbyVersion, CurrentPageIndex + 1, image => NextPageImage = image));
    }

    /// <summary>
    /// Renders a page off the UI thread; a result is dropped when a newer render has started.
    /// </summary>
    private async Task RenderAsync(int version, Func<int> latest, int index, Action<Bitmap?> show)
    {
        // A missing page clears the target image at once, without a version check, so the first
        // page has no previous image and the last no next image.
        if (Document == null || index < 0 || index >= Document.PageCount)
        {
            show(null);
            return;
        }
        try
        {
            // Content and zoom are read here on the calling thread; the background task only gets
            // these values.
            var (content, zoom) = (DisplayContent, ZoomLevel);
            var image = await Task.Run(() => PageRenderer.RenderBitmap(content, index, zoom));
            if (version == latest()) show(image);
        }
        catch (Exception ex)
        {
            // On failure only the status changes; the target image keeps what it showed before.
            StatusMessage = "Sayfa gösterilemedi: " + ex.Message;
        }
    }

    /// <summary>
    /// Being async void, every failure is caught inside; the list is emptied first, then all pages
    /// render at scale 0.2 in one background task and replace the list as a whole only if no later
    /// call started.
    /// </summary>
    private async void BuildThumbnails()
    {
        int version = ++_thumbnailVersion;
        Thumbnails = new();
        if (Document == null) return;
        var (content, count) = (DisplayContent, Document.PageCount);
        try
        {
            var items = await Task.Run(() => Enumerable.Range(0, count)
                .Select(i => new ThumbnailItem(i, PageRenderer.RenderBitmap(content, i, 0.2))).ToList());
            if (version == _thumbnailVersion) Thumbnails = new(items);
        }
        catch (Exception ex)
        {
            StatusMessage = "Küçük resimler oluşturulamadı: " + ex.Message;
        }
    }

    /// <summary>Shows the document again after its pages or annotations changed.</summary>
    private void RefreshDocument()
    {
        // After a deletion the index may point past the end: deleting page index 4 of 5 leaves 4
        // pages, so the index becomes 3.
        if (CurrentPageIndex >= PageCount) CurrentPageIndex = PageCount - 1;
        // Document keeps the same object after an in-place edit, so its setter would not run this
        // hook; it is called by hand.
        OnDocumentChanged(Document);
        NotifyDisplayChanged();
        RefreshCurrentPagePlacements();
    }

    [RelayCommand]
    private async Task Open()
    {
        var path = await PickOpenAsync(Strings.OpenPdf, "*.pdf", "*.hll");
        if (path != null) OpenFile(path);
    }

    public void OpenFile(string path)
    {
        // .hll files are workspaces and take their own path; the check ignores case, so
        // "NOTES.HLL" counts.
        if (Path.GetExtension(path).Equals(".hll", StringComparison.OrdinalIgnoreCase))
        {
            OpenWorkspace(path);
            return;
        }
        try
        {
            var model = _documentService.Open(path);
            // A plain PDF belongs to no workspace, so a later workspace save asks for a path
            // again.
            _workspacePath = null;
            // The index is reset before the new model is shown, so sizes are read for page 0 and
            // not for an index of the old document.
            CurrentPageIndex = 0;
            ShowDocument(model);
            StatusMessage = $"{Path.GetFileName(path)} açıldı";
        }
        catch (Exception ex)
        {
            // When opening fails, the previous document stays shown.
            StatusMessage = "Dosya açılamadı: " + ex.Message;
        }
    }

    /// <summary>Sets Document and the page sizes and placements that depend on it.</summary>
    private void ShowDocument(PdfDocumentModel? model)
    {
        Document = model;
        NotifyDisplayChanged();
        RefreshCurrentPagePlacements();
    }

    [RelayCommand]
    private async Task NewPdf()
    {
        var path = await NewPdfDialog.ShowAsync(Owner!);
        if (path != null) OpenFile(path);
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void CloseDocument()
    {
        ShowDocument(null);
        // With Document null, HasPreviousPage and HasNextPage are false, so all navigation
        // commands are disabled.
        CurrentPageIndex = 0;
        StatusMessage = Strings.Ready;
    }

    [RelayCommand(CanExecute = nameof(HasPreviousPage))]
    private void FirstPage() => CurrentPageIndex = 0;

    [RelayCommand(CanExecute = nameof(HasPreviousPage))]
    private void PrevPage() => CurrentPageIndex--;

    [RelayCommand(CanExecute = nameof(HasNextPage))]
    private void NextPage() => CurrentPageIndex++;

    [RelayCommand(CanExecute = nameof(HasNextPage))]
    private void LastPage() => CurrentPageIndex = PageCount - 1;

    [RelayCommand]
    private void ZoomIn() => ZoomLevel = Math.Min(MaxZoom, ZoomLevel + ZoomStep);

    [RelayCommand]
    private void ZoomOut() => ZoomLevel = Math.Max(MinZoom, ZoomLevel - ZoomStep);

    /// <summary>The whole current page inside the viewport.</summary>
    [RelayCommand]
    private void ZoomFit()
    {
        if (Document == null || ViewportWidth <= 0 || ViewportHeight <= 0) return;
        // Fits the tighter axis: viewport 800 x 600 and a 595 x 842 page give min(1.34, 0.71) =
        // 0.71. The result is not rounded to ZoomStep, so a following ZoomIn gives 0.96.
        ZoomLevel = Math.Clamp(Math.Min(ViewportWidth / PagePointWidth, ViewportHeight / PagePointHeight), MinZoom, MaxZoom);
    }

    [RelayCommand]
    private void ToggleTheme() => IsDarkTheme = !IsDarkTheme;

    private void ApplyTheme()
    {
        if (Application.Current != null)
            Application.Current.RequestedThemeVariant = IsDarkTheme ? ThemeVariant.Dark : ThemeVariant.Light;
    }

    [RelayCommand]
    private void SetLanguage(string language)
    {
        _localizationService.SetLanguage(language);
        // Stores the service's Language rather than the argument, then saves; raising Strings
        // makes every binding to a localized text read it again.
        _settingsService.Current.Language = _localizationService.Language;
        _settingsService.Save();
        OnPropertyChanged(nameof(Strings));
        StatusMessage = Strings.Ready;
    }

    private string DocumentName => Path.GetFileNameWithoutExtension(Document!.FilePath);

    private async Task<IReadOnlyList<string>> PickFilesAsync(string title, bool many, params string[] patterns)
    {
        // The filter is named after its patterns, e.g. "*.pdf, *.hll"; Owner must be set.
        var files = await Owner!.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = many,
            FileTypeFilter = [new FilePickerFileType(string.Join(", ", patterns)) { Patterns = patterns }],
        });
        // Local file system paths of the chosen files; no choice gives an empty list.
        return files.Select(file => file.Path.LocalPath).ToList();
    }

    private async Task<string?> PickOpenAsync(string title, params string[] patterns) =>
        (await PickFilesAsync(title, false, patterns)).FirstOrDefault();

    private async Task<string?> PickSaveAsync(string title, string suggestedName)
    {
        // The extension comes from the suggested name: "report.pdf" gives ".pdf", so the default
        // extension is "pdf" and the only choice matches "*.pdf".
        string extension = Path.GetExtension(suggestedName);
        var file = await Owner!.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = title,
            SuggestedFileName = suggestedName,
            DefaultExtension = extension.TrimStart('.'),
            FileTypeChoices = [new FilePickerFileType(extension) { Patterns = ["*" + extension] }],
        });
        // Null when no file was chosen.
        return file?.Path.LocalPath;
    }

    private async Task<string?> PickFolderAsync(string title)
    {
        var folders = await Owner!.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions { Title = title });
        // The first chosen folder, or null when none was chosen.
        return folders.FirstOrDefault()?.Path.LocalPath;
    }
}
