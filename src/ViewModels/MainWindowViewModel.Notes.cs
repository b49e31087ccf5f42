/*
 * Keeps a plain-text notebook beside the document and turns it into PDF pages and workspace files.
 * NotebookText and the XML form in NotebookXaml mirror each other: changing the text or alignment
 * rebuilds the XML, and setting the XML restores text, font and alignment, with _syncingNotebook
 * stopping each update from triggering the other. The insert commands edit NotebookText around
 * NotesSelectionStart and NotesSelectionEnd, which may come in either order. DrawNotes lays the
 * text onto A4 pages with PdfSharp; those pages are either appended to the document or saved as
 * their own PDF carrying a copy of the document, and workspaces store a document copy with both
 * notebook forms.
 */
using System.Xml.Linq;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxmeTo.Models;
using IxmeTo.Services;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace IxmeTo.ViewModels;

/// <summary>
/// The notebook (a plain TextBox), its XAML form, notes written into PDFs, and .hll workspaces.
/// </summary>
public sealed partial class MainWindowViewModel
{
    /// <summary>
    /// Margin in points on each side of a notes page, and the notes font size in points.
    /// </summary>
    private const double NotesMargin = 50, NotesFontSize = 11;
    /// <summary>
    /// The .hll file last loaded or saved; null means a workspace save must ask for a path.
    /// </summary>
    private string? _workspacePath;
    /// <summary>
    /// _syncingNotebook is set while one notebook form is being written from the other.
    /// </summary>
    private bool _workspaceDirty, _syncingNotebook;

    [ObservableProperty] private bool _isNotesPanelOpen;
    [ObservableProperty] private string _notebookText = string.Empty;
    [ObservableProperty] private string _notebookXaml = string.Empty;
    /// <summary>
    /// Changing the family also notifies NotebookFontFamily, which wraps it for the TextBox.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(NotebookFontFamily))] private string _selectedNotebookFontFamily = "Liberation Sans";
    [ObservableProperty] private TextAlignment _notebookAlignment = TextAlignment.Left;
    [ObservableProperty] private int _notesSelectionStart;
    [ObservableProperty] private int _notesSelectionEnd;

    public IReadOnlyList<string> NotebookFontFamilies { get; } = ["Liberation Sans", "Liberation Serif", "Liberation Mono"];
    /// <summary>The chosen family for the notebook TextBox: a bound string does not reach its FontFamily.</summary>
    public FontFamily NotebookFontFamily => new(SelectedNotebookFontFamily);
    public bool HasNotes => !string.IsNullOrWhiteSpace(NotebookText);
    /// <summary>
    /// Counts non-blank lines: "a", an empty line and " b" give 2.
    /// </summary>
    public string NotesCountLabel => $"{NotebookText.Split('\n').Count(line => !string.IsNullOrWhiteSpace(line))} not";
    /// <summary>
    /// Both flags are false with no document open, whatever the workspace fields hold.
    /// </summary>
    public bool HasWorkspaceFile => HasDocument && _workspacePath != null;
    public bool HasUnsavedWorkspaceChanges => HasDocument && _workspaceDirty;

    private void MarkWorkspaceDirty()
    {
        _workspaceDirty = true;
        // The flag is computed, so its change is raised here by hand.
        OnPropertyChanged(nameof(HasUnsavedWorkspaceChanges));
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void ToggleNotesPanel() => IsNotesPanelOpen = !IsNotesPanelOpen;

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void InsertNotesTable()
    {
        // Insertion goes at the smaller end, as a selection made backwards has start after end.
        int start = Math.Min(NotesSelectionStart, NotesSelectionEnd);
        // Three rows of three empty cells, each row ending in a newline.
        string table = string.Concat(Enumerable.Repeat("|     |     |     |\n", 3));
        // If the caret is mid-line, a leading newline keeps the table on its own lines: with "abc"
        // and the caret at 3 the table starts after "abc\n".
        if (start > 0 && NotebookText[start - 1] != '\n') table = "\n" + table;
        // Any selection is replaced, and from and to both equal the table length, so the caret
        // lands right after the table with nothing selected.
        ReplaceSelection(table, table.Length, table.Length);
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void InsertNotesChecklist() => InsertAtLineStart("☐ ");

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void InsertNotesHeading() => InsertAtLineStart("# ");

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void InsertNotesBold() => WrapSelection("**");

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void InsertNotesItalic() => WrapSelection("*");

    private void InsertAtLineStart(string prefix)
    {
        int caret = Math.Min(NotesSelectionStart, NotesSelectionEnd);
        // Start of the caret's line: for "ab\ncd" with the caret at 4, the last newline at or
        // before index 3 is at 2, so the line starts at 3. No newline gives -1 + 1 = 0, and caret
        // 0 is handled apart so the search never starts at -1.
        int lineStart = caret == 0 ? 0 : NotebookText.LastIndexOf('\n', caret - 1) + 1;
        NotebookText = NotebookText.Insert(lineStart, prefix);
        // The caret moves by the prefix length so it stays before the same character: 4 becomes 6
        // after "# ", and any selection collapses.
        NotesSelectionStart = NotesSelectionEnd = caret + prefix.Length;
    }

    /// <summary>The selection between two markers; with none, an empty pair with the caret inside.</summary>
    private void WrapSelection(string marker)
    {
        int start = Math.Min(NotesSelectionStart, NotesSelectionEnd), end = Math.Max(NotesSelectionStart, NotesSelectionEnd);
        string selected = NotebookText[start..end];
        // The new selection covers the original text: "word" with "**" gives "**word**" selected
        // from 2 to 6 past the start; with nothing selected both are 2, putting the caret between
        // the markers.
        ReplaceSelection(marker + selected + marker, marker.Length, marker.Length + selected.Length);
    }

    /// <summary>Puts text in place of the selection, then selects from..to within it.</summary>
    private void ReplaceSelection(string text, int from, int to)
    {
        int start = Math.Min(NotesSelectionStart, NotesSelectionEnd), end = Math.Max(NotesSelectionStart, NotesSelectionEnd);
        // from and to are offsets from the selection's start, not positions in the whole text.
        NotebookText = NotebookText[..start] + text + NotebookText[end..];
        NotesSelectionStart = start + from;
        NotesSelectionEnd = start + to;
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void SetNotebookAlignment(string alignment) => NotebookAlignment = Enum.Parse<TextAlignment>(alignment);

    partial void OnNotebookTextChanged(string? oldValue, string newValue) => SyncNotebookXaml();

    partial void OnNotebookAlignmentChanged(TextAlignment value) => SyncNotebookXaml();

    private void SyncNotebookXaml()
    {
        // Skipped while OnNotebookXamlChanged is writing the text and alignment, so the XML being
        // read is not rebuilt midway.
        if (_syncingNotebook) return;
        _syncingNotebook = true;
        NotebookXaml = new XElement("Notebook",
            new XAttribute("FontFamily", SelectedNotebookFontFamily),
            new XAttribute("TextAlignment", NotebookAlignment),
            NotebookText.Replace("\r\n", "\n").Split('\n').Select(line => new XElement("Paragraph", line))).ToString();
        _syncingNotebook = false;
    }

    /// <summary>Setting the XAML restores the text, font and alignment it holds.</summary>
    partial void OnNotebookXamlChanged(string? oldValue, string newValue)
    {
        // An empty value is ignored, so clearing NotebookXaml leaves the text as it is.
        if (_syncingNotebook || string.IsNullOrEmpty(newValue)) return;
        _syncingNotebook = true;
        try
        {
            // XElement.Parse throws on malformed input; finally still resets the flag and the
            // exception goes on to the caller.
            var root = XElement.Parse(newValue);
            // A missing FontFamily keeps the current family; a missing or unknown TextAlignment
            // falls back to Left.
            SelectedNotebookFontFamily = (string?)root.Attribute("FontFamily") ?? SelectedNotebookFontFamily;
            NotebookAlignment = Enum.TryParse<TextAlignment>((string?)root.Attribute("TextAlignment"), out var alignment) ? alignment : TextAlignment.Left;
            NotebookText = string.Join("\n", root.Elements("Paragraph").Select(p => p.Value));
        }
        finally
        {
            _syncingNotebook = false;
        }
    }

    /// <summary>
    /// Draws the notes on new A4 pages in the notebook's font and alignment, lines wrapped by
    /// AnnotationService.
    /// </summary>
    private void DrawNotes(PdfDocument pdf)
    {
        var font = new XFont(SelectedNotebookFontFamily, NotesFontSize);
        // Justify and any other value are drawn left-aligned.
        var format = NotebookAlignment switch
        {
            TextAlignment.Center => XStringFormats.TopCenter,
            TextAlignment.Right => XStringFormats.TopRight,
            _ => XStringFormats.TopLeft,
        };
        XGraphics? gfx = null;
        // y starts at double.MaxValue so the first line always opens a page, and text with no
        // wrapped lines adds no page; each line takes 11 x 1.25 = 13.75 points.
        double y = double.MaxValue, width = 0, bottom = 0, lineHeight = NotesFontSize * 1.25;
        try
        {
            // Wrapping is measured at 595 - 2 x 50 = 495 points, the same width each A4 page gives
            // for drawing.
            var measure = XGraphics.CreateMeasureContext(new XSize(595, 842), XGraphicsUnit.Point, XPageDirection.Downwards);
            foreach (var line in AnnotationService.BuildWrappedLines(measure, NotebookText, font, 595 - 2 * NotesMargin).ToList())
            {
                // A new page starts when the next line would pass the bottom margin: lines sit at
                // y = 50, 63.75 and so on, bottom is 842 - 50 = 792, so 53 lines fit on a page.
                if (y + lineHeight > bottom)
                {
                    // The previous page's graphics are disposed before the next page is opened;
                    // finally disposes the last one.
                    gfx?.Dispose();
                    var page = pdf.AddPage();
                    page.Size = PdfSharp.PageSize.A4;
                    gfx = XGraphics.FromPdfPage(page);
                    (y, width, bottom) = (NotesMargin, page.Width.Point - 2 * NotesMargin, page.Height.Point - NotesMargin);
                }
                gfx!.DrawString(line, font, XBrushes.Black, new XRect(NotesMargin, y, width, lineHeight), format);
                y += lineHeight;
            }
        }
        finally
        {
            gfx?.Dispose();
        }
    }

    [RelayCommand(CanExecute = nameof(CanUseNotes))]
    public void SaveNotesToDocument()
    {
        string temp = Path.Combine(Path.GetTempPath(), $"ixmeto_notes_{Guid.NewGuid():N}.pdf");
        try
        {
            // The notes document is saved and disposed before AppendPages reads the temp file.
            using (var notes = new PdfDocument())
            {
                DrawNotes(notes);
                notes.Save(temp);
            }
            // The old page count is the index the first appended notes page gets: a 10-page
            // document shows index 10 afterwards.
            int first = PageCount;
            EditDocument(() => _documentService.AppendPages(Document!, temp), "Notlar belgeye eklendi");
            CurrentPageIndex = first;
        }
        finally
        {
            // The temp file is removed whether the append worked or not.
            File.Delete(temp);
        }
    }

    /// <summary>
    /// Notes commands need an open document and at least one non-whitespace character.
    /// </summary>
    private bool CanUseNotes => HasDocument && HasNotes;

    [RelayCommand(CanExecute = nameof(CanUseNotes))]
    private Task ShareNotes() => ShareFileAsync(SaveNotesPdf);

    /// <summary>The notes as a PDF of their own, with a saved copy of the document attached.</summary>
    public string SaveNotesPdf()
    {
        string copy = SaveTemporaryCopy();
        // The document copy and the notes PDF share one temporary folder: for "report" it holds
        // report.pdf and report_notlar.pdf.
        string path = Path.Combine(Path.GetDirectoryName(copy)!, DocumentName + "_notlar.pdf");
        using var notes = new PdfDocument();
        DrawNotes(notes);
        // The copy is embedded under its own file name, and its stream is closed before the notes
        // file is saved.
        using (var attachment = File.OpenRead(copy))
            notes.AddEmbeddedFile(Path.GetFileName(copy), attachment);
        notes.Save(path);
        // The path is returned so ShareFileAsync can hand the file to the dialog.
        return path;
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task SaveWorkspace()
    {
        // Once a workspace path is known, saving writes there again without a picker.
        var path = _workspacePath ?? await PickSaveAsync(Strings.SaveWorkspace, DocumentName + ".hll");
        if (path != null) SaveWorkspaceAs(path);
    }

    public void SaveWorkspaceAs(string path)
    {
        try
        {
            // The workspace gets a fresh copy of the document with all edits, plus both notebook
            // forms.
            _workspaceService.SaveWorkspace(path, SaveTemporaryCopy(),
                new HllWorkspaceModel { NotebookText = NotebookText, NotebookXaml = NotebookXaml });
            // The path and the clean state are set only after the write succeeded.
            _workspacePath = path;
            SetWorkspaceClean();
            StatusMessage = $"Çalışma kaydedildi: {Path.GetFileName(path)}";
        }
        catch (Exception ex)
        {
            StatusMessage = "Çalışma kaydedilemedi: " + ex.Message;
        }
    }

    private void OpenWorkspace(string path)
    {
        try
        {
            var loaded = _workspaceService.LoadWorkspace(path);
            // OpenFile clears _workspacePath and reports its own failures without throwing, so the
            // path is set again below, after it.
            OpenFile(loaded.PdfPath);
            // The XML form is used when present because it also restores font and alignment;
            // otherwise the plain text is taken.
            if (string.IsNullOrEmpty(loaded.Manifest.NotebookXaml))
                NotebookText = loaded.Manifest.NotebookText;
            else
                NotebookXaml = loaded.Manifest.NotebookXaml;
            _workspacePath = path;
            SetWorkspaceClean();
            StatusMessage = $"{Path.GetFileName(path)} açıldı";
        }
        catch (Exception ex)
        {
            SyncNotebookXaml(); // XAML that could not be read does not stay in NotebookXaml
            StatusMessage = "Çalışma açılamadı: " + ex.Message;
        }
    }

    private void SetWorkspaceClean()
    {
        // Both flags are raised because each is computed from workspace fields that carry no
        // notification of their own.
        _workspaceDirty = false;
        OnPropertyChanged(nameof(HasUnsavedWorkspaceChanges));
        OnPropertyChanged(nameof(HasWorkspaceFile));
    }
}
