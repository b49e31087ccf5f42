/*
 * Checks NewPdfCreationService.Create, which builds one PDF from a mix of PDF, PNG, Word and Excel
 * inputs. The tests check that pages come out in input order and progress messages are reported.
 * They also check that the default options fit a wide sheet on one landscape page while all-false
 * options do not, and that a cancelled run leaves no output file. The Word and Excel inputs are
 * written on the fly with the OpenXML SDK and ClosedXML.
 */
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using IxmeTo.Services;
using Sheet = DocumentFormat.OpenXml.Spreadsheet;
using PdfSharp.Pdf.IO;
using Xunit;

namespace IxmeTo.Tests;

public class NewPdfTests
{
    private static string MakeDocx(string folder, string text)
    {
        string path = Path.Combine(folder, "rapor.docx");
        using var doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
        // A single paragraph with one run, so the page text is just the given string.
        doc.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(new Run(new Text(text)))));
        return path;
    }

    /// <summary>A sheet with fitToPage="false" in its properties, as LibreOffice saves one.</summary>
    private static string MakeXlsx(string folder, int columns)
    {
        string path = Path.Combine(folder, $"tablo{columns}.xlsx");
        using (var workbook = new XLWorkbook())
        {
            var sheet = workbook.AddWorksheet("Sayfa1");
            for (int c = 1; c <= columns; c++)
                sheet.Cell(1, c).Value = c == 1 ? "ExcelMetni" : $"Sutun basligi {c}";
            workbook.SaveAs(path);
        }
        // Reopened for editing after ClosedXML saves, and written back on dispose, to put
        // fitToPage="false" into the sheet properties.
        using var document = SpreadsheetDocument.Open(path, true);
        document.WorkbookPart!.WorksheetParts.Single().Worksheet.SheetProperties = new Sheet.SheetProperties(new Sheet.PageSetupProperties { FitToPage = false });
        return path;
    }

    [Fact]
    public void PdfImageWordAndExcelBecomePagesInOrder()
    {
        string folder = TestApp.TempFolder(), output = Path.Combine(folder, "out.pdf");
        string[] paths = [TestApp.MakePdf(folder, ["PdfMetni"]), TestApp.MakePng(folder, 200, 100), MakeDocx(folder, "WordMetni"), MakeXlsx(folder, 2)];
        var messages = new List<string>();

        new NewPdfCreationService().Create(paths, output, new NewPdfCreationOptions(), new SyncProgress(messages), CancellationToken.None);

        var texts = TestApp.PageTexts(output);
        // One page per input: the PNG is the second page, and the Word and Excel texts follow in
        // order.
        Assert.Equal(4, texts.Length);
        Assert.Contains("PdfMetni", texts[0]);
        Assert.Contains("WordMetni", texts[2]);
        Assert.Contains("ExcelMetni", texts[3]);
        Assert.Contains("rapor.docx dönüştürülüyor...", messages);
    }

    [Fact]
    public void ExcelOptionsFitWideSheetOnLandscapePages()
    {
        string folder = TestApp.TempFolder(), on = Path.Combine(folder, "on.pdf"), off = Path.Combine(folder, "off.pdf");
        string[] wide = [MakeXlsx(folder, 14)];
        var service = new NewPdfCreationService();

        service.Create(wide, on, new NewPdfCreationOptions(), null, CancellationToken.None);
        // All three options off. The fitted output must be a single landscape page, and the plain
        // one must run to more pages.
        service.Create(wide, off, new NewPdfCreationOptions(false, false, false), null, CancellationToken.None);

        using var fitted = PdfReader.Open(on, PdfDocumentOpenMode.Import);
        Assert.Equal(1, fitted.PageCount);
        Assert.True(fitted.Pages[0].Width.Point > fitted.Pages[0].Height.Point);
        using var plain = PdfReader.Open(off, PdfDocumentOpenMode.Import);
        Assert.True(plain.PageCount > 1);
    }

    [Fact]
    public void CancellationLeavesNoOutput()
    {
        string folder = TestApp.TempFolder(), output = Path.Combine(folder, "out.pdf");
        // The token cancels after 300 milliseconds, which the test expects to happen while the
        // conversions are still running.
        using var cancel = new CancellationTokenSource(TimeSpan.FromMilliseconds(300));
        Assert.ThrowsAny<OperationCanceledException>(() =>
            new NewPdfCreationService().Create([MakeDocx(folder, "x"), MakeXlsx(folder, 2)], output, new NewPdfCreationOptions(), null, cancel.Token));
        // A cancelled run must not leave a partial file behind.
        Assert.False(File.Exists(output));
    }

    /// <summary>
    /// Records each message on the reporting thread before Report returns, unlike
    /// Progress&lt;T&gt;, which posts to a synchronization context. The list is therefore complete
    /// once Create returns.
    /// </summary>
    private sealed class SyncProgress(List<string> messages) : IProgress<(int Percent, string Message)>
    {
        public void Report((int Percent, string Message) value) => messages.Add(value.Message);
    }
}
