/*
 * Tests for the notes panel of MainWindowViewModel. They cover the formatting commands that
 * rewrite NotebookText around NotesSelectionStart and NotesSelectionEnd, and the panel buttons in
 * a shown MainWindow. They also cover the NotebookXaml round trip, saving notes as a page of the
 * document and as a PDF of their own, and the workspace file with its unsaved-changes flag. Most
 * tests use a bare view model holding a one-page PDF. The button test needs a real window so that
 * mouse clicks reach the panel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.VisualTree;
using IxmeTo.Models;
using IxmeTo.Services;
using IxmeTo.ViewModels;
using Xunit;

namespace IxmeTo.Tests;

public class NotesTests
{
    /// <summary>
    /// Each call makes a fresh temporary folder and a one-page PDF, so notes state never carries
    /// over between tests.
    /// </summary>
    private static MainWindowViewModel Open(string folder)
    {
        var vm = new MainWindowViewModel();
        vm.OpenFile(TestApp.MakePdf(folder, ["Belge"]));
        return vm;
    }

    [AvaloniaFact]
    public void InsertCommandsActAtCaretAndSelection()
    {
        var vm = Open(TestApp.TempFolder());
        vm.NotebookText = "bir\niki";
        vm.NotesSelectionStart = vm.NotesSelectionEnd = 6;
        // The caret at 6 is inside the second line, so both prefixes go to the start of that line
        // rather than at the caret: first the checklist mark, then the heading mark in front of
        // it.
        vm.InsertNotesChecklistCommand.Execute(null);
        vm.InsertNotesHeadingCommand.Execute(null);
        Assert.Equal("bir\n# ☐ iki", vm.NotebookText);

        (vm.NotesSelectionStart, vm.NotesSelectionEnd) = (0, 3);
        // Selection 0..3 covers the first word. After wrapping, the selection moves right by the
        // two opening asterisks to 2..5 and still covers that word.
        vm.InsertNotesBoldCommand.Execute(null);
        Assert.Equal("**bir**\n# ☐ iki", vm.NotebookText);
        Assert.Equal((2, 5), (vm.NotesSelectionStart, vm.NotesSelectionEnd));

        vm.NotesSelectionStart = vm.NotesSelectionEnd = 0;
        // An empty selection at 0 gets an empty italic pair in front of the bold marks, and the
        // caret is left between its two asterisks at 1.
        vm.InsertNotesItalicCommand.Execute(null);
        Assert.StartsWith("***", vm.NotebookText);
        Assert.Equal((1, 1), (vm.NotesSelectionStart, vm.NotesSelectionEnd));

        vm.NotesSelectionStart = vm.NotesSelectionEnd = 3;
        vm.InsertNotesTableCommand.Execute(null);
        // A line with four pipes has three cells, and one table insertion is expected to add three
        // such lines.
        Assert.Equal(3, vm.NotebookText.Split('\n').Count(line => line.StartsWith("|") && line.Count(c => c == '|') == 4));
    }

    [AvaloniaFact]
    public void PanelButtonsKeepTheSelectionAndTheBoxShowsTheFont()
    {
        var (vm, window) = TestApp.ShowWindow(TestApp.MakePdf(TestApp.TempFolder(), ["Belge"]));
        vm.ToggleNotesPanelCommand.Execute(null);
        window.UpdateLayout();
        // The notes editor is found as the only TextBox that accepts Return, so the single-line
        // boxes in the window do not match.
        var box = window.GetVisualDescendants().OfType<TextBox>().Single(t => t.AcceptsReturn);
        box.Text = "beta line";
        box.Focus();
        (box.SelectionStart, box.SelectionEnd) = (5, 9);
        // The click is sent as real pointer events on the B button. The expected text shows that
        // the box's selection 5..9 still wraps the second word after the button is pressed.
        var bold = window.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "B");
        var at = bold.TranslatePoint(new Point(5, 5), window)!.Value;
        window.MouseDown(at, MouseButton.Left);
        window.MouseUp(at, MouseButton.Left);
        Assert.Equal("beta **line**", vm.NotebookText);

        vm.SelectedNotebookFontFamily = "Liberation Mono";
        Assert.Equal("Liberation Mono", box.FontFamily.Name);
    }

    [AvaloniaFact]
    public void NotebookXamlRestoresTextFontAndAlignment()
    {
        var vm = Open(TestApp.TempFolder());
        vm.NotebookText = "ilk <satır>\nikinci";
        vm.SetNotebookAlignmentCommand.Execute("Center");
        vm.SelectedNotebookFontFamily = "Liberation Serif";

        var other = Open(TestApp.TempFolder());
        // The text holds angle brackets and a newline, so this round trip checks that NotebookXaml
        // carries them and restores text, font and alignment together.
        other.NotebookXaml = vm.NotebookXaml;
        Assert.Equal(("ilk <satır>\nikinci", "Liberation Serif", TextAlignment.Center),
            (other.NotebookText, other.SelectedNotebookFontFamily, other.NotebookAlignment));
    }

    [AvaloniaFact]
    public void NotesGoIntoTheDocumentAndIntoTheirOwnPdf()
    {
        var vm = Open(TestApp.TempFolder());
        vm.NotebookText = "Toplanti notu\nikinci satir";
        vm.SelectedNotebookFontFamily = "Liberation Mono";
        vm.SaveNotesToDocumentCommand.Execute(null);
        // Saving notes to the document adds one page after the single original page and shows it,
        // hence index 1.
        Assert.Equal(2, vm.PageCount);
        Assert.Equal(1, vm.CurrentPageIndex);
        Assert.Contains("Toplanti notu", TestApp.PageTexts(SavedCopy(vm))[1]);

        // The notes PDF carries the chosen font by name and an embedded file whose first four
        // bytes are the PDF header.
        using var notes = UglyToad.PdfPig.PdfDocument.Open(vm.SaveNotesPdf());
        Assert.Contains("ikinci satir", string.Join(" ", notes.GetPage(1).GetWords().Select(w => w.Text)));
        Assert.EndsWith("Liberation Mono", notes.GetPage(1).Letters[0].FontName);
        Assert.True(notes.Advanced.TryGetEmbeddedFiles(out var files));
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(files.Single().Bytes.ToArray(), 0, 4));
    }

    private static string SavedCopy(MainWindowViewModel vm)
    {
        string path = Path.Combine(TestApp.TempFolder(), "copy.pdf");
        vm.SaveDocumentAs(path);
        return path;
    }

    [AvaloniaFact]
    public void WorkspaceRoundTripAndDirtyFlag()
    {
        string folder = TestApp.TempFolder(), hll = Path.Combine(folder, "calisma.hll");
        var vm = Open(folder);
        vm.NotebookText = "not";
        Assert.True(vm.HasUnsavedWorkspaceChanges);
        vm.SetNotebookAlignmentCommand.Execute("Right");
        vm.SaveWorkspaceAs(hll);
        Assert.False(vm.HasUnsavedWorkspaceChanges);
        Assert.True(vm.HasWorkspaceFile);

        var reopened = new MainWindowViewModel();
        string broken = Path.Combine(folder, "bozuk.hll");
        // This workspace's NotebookXaml is cut off, so it must fail to open. Opening it twice
        // checks that a failed open leaves no workspace state behind for the next attempt.
        new HllWorkspaceService().SaveWorkspace(broken, vm.Document!.FilePath, new HllWorkspaceModel { NotebookXaml = "<Notebook" });
        for (int i = 0; i < 2; i++)
        {
            reopened.OpenFile(broken);
            Assert.Contains("Çalışma açılamadı", reopened.StatusMessage);
            Assert.False(reopened.HasWorkspaceFile);
        }
        reopened.OpenFile(hll);
        // The good workspace restores notes and alignment along with its single-page document and
        // starts clean. Only a later edit sets the flag again.
        Assert.Equal(("not", TextAlignment.Right, 1), (reopened.NotebookText, reopened.NotebookAlignment, reopened.PageCount));
        Assert.Contains("Belge", TestApp.PageTexts(reopened.Document!.FilePath)[0]);
        Assert.False(reopened.HasUnsavedWorkspaceChanges);
        reopened.NotebookText = "not 2";
        Assert.True(reopened.HasUnsavedWorkspaceChanges);
    }
}
