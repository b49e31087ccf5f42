/*
 * Partial-method hooks that CommunityToolkit's generated observable properties call after their
 * values change. Each hook raises change notifications for the derived properties and commands
 * that depend on the changed value, then starts the matching rendering, search or persistence
 * work. A document swap re-queries nearly every command and rebuilds thumbnails and renders, and a
 * page change keeps the index in range before refreshing the display. The editing-mode flags are
 * kept mutually exclusive through ClearModesExcept, and notebook changes re-evaluate the notes
 * commands.
 */
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxmeTo.Models;
using IxmeTo.Services;
using Avalonia;

namespace IxmeTo.ViewModels;

/// <summary>
/// Main window view model - orchestrates PDF viewing, editing, annotations, and notes.
/// </summary>
public sealed partial class MainWindowViewModel : ViewModelBase
{
    partial void OnDocumentChanged(PdfDocumentModel? value)
    {
        // Derived properties such as PageLabel, the neighbour-page sizes and the notes labels read
        // from Document, so bindings must be told to re-read them when the document is replaced or
        // cleared.
        OnPropertyChanged(nameof(HasDocument));
        OnPropertyChanged(nameof(HasNoDocument));
        OnPropertyChanged(nameof(PageCount));
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(PageLabel));
        OnPropertyChanged(nameof(HasNotes));
        OnPropertyChanged(nameof(NotesCountLabel));
        OnPropertyChanged(nameof(HasPreviousPage));
        OnPropertyChanged(nameof(HasNextPage));
        OnPropertyChanged(nameof(PreviousPageWidth));
        OnPropertyChanged(nameof(PreviousPageHeight));
        OnPropertyChanged(nameof(PreviousPageWorkAreaWidth));
        OnPropertyChanged(nameof(NextPageWidth));
        OnPropertyChanged(nameof(NextPageHeight));
        OnPropertyChanged(nameof(NextPageWorkAreaWidth));
        // Each command's CanExecute can depend on whether a document is loaded, so every bound
        // control is asked to re-query it; a command left out of this list would keep its old
        // enabled state after opening or closing a file.
        SaveCommand.NotifyCanExecuteChanged();
        SaveAsCommand.NotifyCanExecuteChanged();
        ShareCommand.NotifyCanExecuteChanged();
        ExportCommand.NotifyCanExecuteChanged();
        SendToMobileCommand.NotifyCanExecuteChanged();
        PrintCommand.NotifyCanExecuteChanged();
        MergeCommand.NotifyCanExecuteChanged();
        SplitCommand.NotifyCanExecuteChanged();
        ProtectCommand.NotifyCanExecuteChanged();
        RotatePageCommand.NotifyCanExecuteChanged();
        DeletePageCommand.NotifyCanExecuteChanged();
        FirstPageCommand.NotifyCanExecuteChanged();
        NextPageCommand.NotifyCanExecuteChanged();
        PrevPageCommand.NotifyCanExecuteChanged();
        LastPageCommand.NotifyCanExecuteChanged();
        CloseDocumentCommand.NotifyCanExecuteChanged();
        DigitalSignCommand.NotifyCanExecuteChanged();
        AddSignatureCommand.NotifyCanExecuteChanged();
        AddTextCommand.NotifyCanExecuteChanged();
        AddDateCommand.NotifyCanExecuteChanged();
        AddImageCommand.NotifyCanExecuteChanged();
        CopyCurrentPageTextCommand.NotifyCanExecuteChanged();
        CopyDocumentTextCommand.NotifyCanExecuteChanged();
        CopyCurrentPageTableCommand.NotifyCanExecuteChanged();
        AppendPagesCommand.NotifyCanExecuteChanged();
        SmartDeleteCommand.NotifyCanExecuteChanged();
        ToggleScreenshotModeCommand.NotifyCanExecuteChanged();
        SetDrawingShapeCommand.NotifyCanExecuteChanged();
        SetNotebookAlignmentCommand.NotifyCanExecuteChanged();
        ToggleNotesPanelCommand.NotifyCanExecuteChanged();
        InsertNotesTableCommand.NotifyCanExecuteChanged();
        InsertNotesChecklistCommand.NotifyCanExecuteChanged();
        InsertNotesHeadingCommand.NotifyCanExecuteChanged();
        InsertNotesBoldCommand.NotifyCanExecuteChanged();
        InsertNotesItalicCommand.NotifyCanExecuteChanged();
        ShareNotesCommand.NotifyCanExecuteChanged();
        SaveNotesToDocumentCommand.NotifyCanExecuteChanged();
        SaveWorkspaceCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(HasWorkspaceFile));
        OnPropertyChanged(nameof(HasUnsavedWorkspaceChanges));
        OnPropertyChanged(nameof(HasDocument));
        // Search hits belong to the old pages: search again, staying on the current page.
        if (IsSearchOpen) _ = SearchAsync(goToFirstHit: false);

        // Thumbnails are rebuilt first, then the current page is rendered, then its neighbours, so
        // the visible page is queued ahead of the previews.
        BuildThumbnails();
        RenderCurrentPageAsync();
        RenderNearbyPagesAsync();
    }

    partial void OnCurrentPageIndexChanged(int value)
    {
        // Clamp to valid range immediately to prevent out-of-bounds issues
        if (Document != null && Document.PageCount > 0)
        {
            // Example: with 5 pages, a request for index 7 and a last valid index of 3, the index
            // is set back to 3, which runs this handler again with a valid value. If the last
            // valid index came from a longer document, say 9, it is clamped to 4.
            if (value < 0 || value >= Document.PageCount)
            {
                // Reset to last known valid page instead of doing nothing
                CurrentPageIndex = Math.Clamp(_lastValidPageIndex, 0, Document.PageCount - 1);
                // Returning here skips the refresh for the rejected value; the reassignment above
                // has already run it for the corrected index.
                return;
            }
        }

        // Track last valid page whenever we move to a valid position
        if (value >= 0)
        {
            // Only non-negative values are recorded. With no document or zero pages no range check
            // applies, so any value of 0 or more is stored.
            _lastValidPageIndex = value;
        }

        // The notes labels depend on the page, so they are refreshed along with the page label.
        OnPropertyChanged(nameof(PageLabel));
        OnPropertyChanged(nameof(HasNotes));
        OnPropertyChanged(nameof(NotesCountLabel));
        RenderNearbyPagesAsync(); // önceki/sonraki sayfa önizlemelerini arka planda önbelleğe al
        NotifyDisplayChanged();
        RefreshCurrentPagePlacements();
        OnPropertyChanged(nameof(HasPreviousPage));
        OnPropertyChanged(nameof(HasNextPage));
        OnPropertyChanged(nameof(PreviousPageWidth));
        OnPropertyChanged(nameof(PreviousPageHeight));
        OnPropertyChanged(nameof(PreviousPageWorkAreaWidth));
        OnPropertyChanged(nameof(NextPageWidth));
        OnPropertyChanged(nameof(NextPageHeight));
        OnPropertyChanged(nameof(NextPageWorkAreaWidth));

        // Update search hit overlay when page changes
        if (IsSearchOpen && !string.IsNullOrWhiteSpace(SearchQuery))
        {
            // The hit overlay is rebuilt only while search is open with a non-blank query;
            // otherwise the page change leaves search state alone.
            RefreshSearchHitOverlay();
            UpdateActiveHit();
        }

        // The full render of the new page is started after all display and overlay notifications
        // have been raised.
        RenderCurrentPageAsync();
    }

    partial void OnZoomLevelChanged(double value)
    {
        // The zoom label and display size are refreshed before the page is re-rendered at the new
        // zoom.
        OnPropertyChanged(nameof(ZoomLabel));
        NotifyDisplayChanged();
        RenderCurrentPageAsync();
        RenderNearbyPagesAsync(); // zoom değişince önizleme de yeni ölçekle hazırlansın
    }

    partial void OnViewportWidthChanged(double value)
    {
        // The neighbour preview work areas depend on the viewport width, so only those two
        // bindings need refreshing.
        OnPropertyChanged(nameof(PreviousPageWorkAreaWidth));
        OnPropertyChanged(nameof(NextPageWorkAreaWidth));
    }
    partial void OnViewportHeightChanged(double value)
    {
    }

    partial void OnIsDarkThemeChanged(bool value)
    {
        // The theme is written to settings as "Dark" or "Light" and saved before it is applied, so
        // the choice persists across restarts.
        _settingsService.Current.Theme = value ? "Dark" : "Light";
        _settingsService.Save();

        // Apply theme to app
        ApplyTheme();
    }

    // Mode exclusivity - when one mode is enabled, disable all others
    partial void OnIsScreenshotModeChanged(bool value)
    {
        if (value)
        {
            // Other modes are cleared only when this one is switched on; switching it off clears
            // nothing else.
            ClearModesExcept(nameof(IsScreenshotMode));
        }
        // The status is assigned after the clearing step, so any message posted while other modes
        // are cleared is replaced by this one.
        StatusMessage = value ? "Ekran görüntüsü modu - bir alan seçin (ESC ile iptal)" : "Hazır";
    }

    partial void OnIsTextModeChanged(bool value)
    {
        if (value)
        {
            ClearModesExcept(nameof(IsTextMode));
        }
        StatusMessage = value ? "Yazı modu - sayfada yazmak istediğiniz yere tıklayın" : "Hazır";
    }

    partial void OnIsStickyNoteModeChanged(bool value)
    {
        if (value)
        {
            ClearModesExcept(nameof(IsStickyNoteMode));
        }
        StatusMessage = value ? "Yorum modu — sayfada bir noktaya tiklayin" : "Hazır";
    }

    partial void OnIsHighlightModeChanged(bool value)
    {
        if (value)
        {
            ClearModesExcept(nameof(IsHighlightMode));
        }
        StatusMessage = value ? "Vurgu modu - sayfada bir alan seçin" : "Hazır";
    }

    partial void OnIsCalloutModeChanged(bool value)
    {
        if (value)
        {
            ClearModesExcept(nameof(IsCalloutMode));
        }
        StatusMessage = value ? "Açıklama kutusu modu - bağlamak istediğiniz noktaya tıklayın" : "Hazır";
    }

    partial void OnIsDrawingModeChanged(bool value)
    {
        if (value)
        {
            ClearModesExcept(nameof(IsDrawingMode));
        }
        // Drawing mode's message comes from GetDrawingModeStatus, which lets it vary with the
        // selected shape.
        StatusMessage = value ? GetDrawingModeStatus() : "Hazır";
    }

    partial void OnIsPencilModeChanged(bool value)
    {
        if (value)
        {
            ClearModesExcept(nameof(IsPencilMode));
        }
        StatusMessage = value ? "Kalem modu - serbest çizim için sürükleyin" : "Hazır";
    }

    partial void OnIsEraserModeChanged(bool value)
    {
        if (value)
        {
            ClearModesExcept(nameof(IsEraserMode));
        }
        StatusMessage = value ? "Silgi modu - kaldırmak istediğiniz öğeye tıklayın" : "Hazır";
    }

    partial void OnDrawingShapeChanged(string value)
    {
        // A shape change updates the status only while drawing mode is active, so choosing a shape
        // in another mode leaves its message alone.
        if (IsDrawingMode)
        {
            StatusMessage = GetDrawingModeStatus();
        }
    }

    // Notes panel property changes
    partial void OnNotebookTextChanged(string value)
    {
        // HasNotes and the count label follow the notebook text, and the share, save-to-document
        // and save-workspace commands re-check whether they can run.
        OnPropertyChanged(nameof(HasNotes));
        OnPropertyChanged(nameof(NotesCountLabel));
        ShareNotesCommand.NotifyCanExecuteChanged();
        SaveNotesToDocumentCommand.NotifyCanExecuteChanged();
        SaveWorkspaceCommand.NotifyCanExecuteChanged();
    }

    partial void OnNotebookXamlChanged(string value)
    {
        ShareNotesCommand.NotifyCanExecuteChanged();
        SaveNotesToDocumentCommand.NotifyCanExecuteChanged();
        SaveWorkspaceCommand.NotifyCanExecuteChanged();
        // Unlike a plain-text change, a XAML change also marks the workspace as having unsaved
        // changes.
        MarkWorkspaceDirty();
    }

    partial void OnSelectedNotebookFontFamilyChanged(string value)
    {
        // A font change is handled by SyncNotebookXaml rather than by raising notifications here.
        SyncNotebookXaml();
    }
}
