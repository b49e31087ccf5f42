/*
 * Exercises document editing through MainWindowViewModel on a three-page PDF whose pages hold the
 * texts bir, iki and uc, then checks the saved files with PdfSharp and the test helpers. The areas
 * covered are page rotation, deletion and appending; annotation page indices after a deletion;
 * comments saved as text annotations; password protection; splitting and PNG export; and printing
 * through a stub lp command.
 */
using Avalonia;
using Avalonia.Headless.XUnit;
using IxmeTo.ViewModels;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.IO;
using Xunit;

namespace IxmeTo.Tests;

public class DocumentTests
{
    private static (MainWindowViewModel Vm, string Folder) OpenThree()
    {
        string folder = TestApp.TempFolder();
        var vm = new MainWindowViewModel();
        vm.OpenFile(TestApp.MakePdf(folder, ["bir", "iki", "uc"]));
        return (vm, folder);
    }

    [AvaloniaFact]
    public async Task RotateDeleteAndAppendAreSaved()
    {
        var (vm, folder) = OpenThree();
        vm.RotatePageCommand.Execute(null);
        // Deleting page 1 removes iki. Appending dort brings the count back to 3, and the current
        // page becomes the second of three.
        vm.CurrentPageIndex = 1;
        vm.DeletePageCommand.Execute(null);
        await vm.AppendFilesAsync([TestApp.MakePdf(folder, ["dort"])]);
        Assert.Equal(3, vm.PageCount);
        Assert.Equal("2 / 3", vm.PageLabel);

        string saved = Path.Combine(folder, "saved.pdf");
        vm.SaveDocumentAs(saved);
        // Spaces are removed before comparing, so only the letters of each page count.
        Assert.Equal(["bir", "uc", "dort"], TestApp.PageTexts(saved).Select(text => text.Replace(" ", "")));
        using var doc = PdfReader.Open(saved, PdfDocumentOpenMode.Import);
        Assert.Equal(90, doc.Pages[0].Rotate);
        // Saving under a new path makes that path the document's path.
        Assert.Equal(saved, vm.Document!.FilePath);
    }

    [AvaloniaFact]
    public void DeletingAPageMovesLaterAnnotationsUp()
    {
        var (vm, _) = OpenThree();
        for (int page = 0; page < 3; page++)
        {
            vm.CurrentPageIndex = page;
            vm.AddComment(new Point(50, 50), $"not {page}");
        }
        vm.CurrentPageIndex = 1;
        vm.DeletePageCommand.Execute(null);
        // The note on the deleted page goes with it, and the note from page 2 now sits on page 1.
        Assert.Equal([(0, "not 0"), (1, "not 2")], vm.Document!.Annotations.Select(a => (a.PageIndex, a.Text)));
    }

    [AvaloniaFact]
    public void SaveWritesCommentAsTextAnnotationAndClearsPending()
    {
        var (vm, folder) = OpenThree();
        vm.AddComment(new Point(100, 100), "Kontrol edilecek");
        string saved = Path.Combine(folder, "saved.pdf");
        vm.SaveDocumentAs(saved);

        // Saving writes the pending annotations into the file and empties the list.
        Assert.Empty(vm.Document!.Annotations);
        using var doc = PdfReader.Open(saved, PdfDocumentOpenMode.Import);
        var note = Assert.Single(doc.Pages[0].Annotations.OfType<PdfAnnotation>());
        Assert.Equal("/Text", note.Elements.GetName("/Subtype"));
        Assert.Equal("Kontrol edilecek", note.Contents);
    }

    [AvaloniaFact]
    public void ProtectNeedsThePassword()
    {
        var (vm, folder) = OpenThree();
        string path = Path.Combine(folder, "protected.pdf");
        vm.ProtectDocument(path, "gizli");
        // Opening without the password must throw; with the password, all three pages are present.
        Assert.ThrowsAny<Exception>(() => PdfReader.Open(path, PdfDocumentOpenMode.Import).Dispose());
        using var doc = PdfReader.Open(path, "gizli", PdfDocumentOpenMode.Import);
        Assert.Equal(3, doc.PageCount);
    }

    [AvaloniaFact]
    public async Task SplitAndExportWriteOneFileAPage()
    {
        var (vm, _) = OpenThree();
        // The text placement on page 0 must reach the split file for page 1.
        vm.AddTextPlacement(new Point(100, 300), "EK");
        string split = TestApp.TempFolder(), export = TestApp.TempFolder();
        vm.SplitDocument(split);
        await vm.ExportPagesAsync(export);

        string name = Path.GetFileNameWithoutExtension(vm.Document!.FilePath);
        for (int n = 1; n <= 3; n++)
        {
            using var page = PdfReader.Open(Path.Combine(split, $"{name}_{n}.pdf"), PdfDocumentOpenMode.Import);
            Assert.Equal(1, page.PageCount);
            Assert.True(File.Exists(Path.Combine(export, $"{name}_{n}.png")));
        }
        Assert.Contains("EK", TestApp.PageTexts(Path.Combine(split, $"{name}_1.pdf"))[0]);
        // Only the three page files are written to the split folder.
        Assert.Equal(3, Directory.GetFiles(split).Length);
    }

    [AvaloniaFact]
    public async Task PrintHandsAPdfToLp()
    {
        var (vm, _) = OpenThree();
        string jobs = TestApp.TempFolder(), path = Environment.GetEnvironmentVariable("PATH")!;
        // Relative path from the test output folder to a stubs folder. Putting it first on PATH
        // makes the stub lp take precedence over any installed one.
        string stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs"));
        Environment.SetEnvironmentVariable("PATH", stubs + ":" + path);
        // Folder from which the test reads the print job after printing.
        Environment.SetEnvironmentVariable("IXMETO_PRINT_DIR", jobs);
        try
        {
            await vm.Print();
        }
        finally
        {
            // PATH is restored even when Print throws, so later tests see the original value.
            Environment.SetEnvironmentVariable("PATH", path);
        }
        var job = Assert.Single(Directory.GetFiles(jobs));
        // The job must be a PDF, and the status must be a Turkish success message.
        Assert.StartsWith("%PDF", File.ReadAllText(job));
        Assert.StartsWith("Yazdırıldı", vm.StatusMessage);
    }
}
