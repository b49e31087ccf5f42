/*
 * Merges the given files into one new PDF in list order, reporting progress and checking the
 * cancellation token before each file. PDFs are imported page by page, and listed image types each
 * get one page sized to the image. Every other extension goes to soffice conversion, and Excel
 * workbooks are first rewritten on a copy according to the options. Intermediate files live in one
 * temporary folder per call, whose deletion is attempted whether creation succeeds or not.
 */
using System.Diagnostics;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace IxmeTo.Services;

/// <summary>
/// Builds one PDF from PDFs, images, Word and Excel files, in list order. TIFF, Word and Excel
/// files are converted by LibreOffice (soffice), each run with a profile of its own.
/// </summary>
public sealed class NewPdfCreationService : INewPdfCreationService
{
    /// <summary>
    /// Extensions are compared after lower-casing; anything not listed, such as .tif or .docx,
    /// falls through to soffice.
    /// </summary>
    private static readonly string[] ImageExtensions = [".jpg", ".jpeg", ".png", ".bmp"];
    /// <summary>
    /// Files with these extensions go through PrepareWorkbook before conversion.
    /// </summary>
    private static readonly string[] ExcelExtensions = [".xls", ".xlsx", ".xlsm"];

    public void Create(IReadOnlyList<string> paths, string outputPath, NewPdfCreationOptions options,
                       IProgress<(int Percent, string Message)>? progress, CancellationToken token)
    {
        // A Guid-named folder per call keeps concurrent creations from sharing intermediate files.
        string tempFolder = Path.Combine(Path.GetTempPath(), $"ixmeto_new_{Guid.NewGuid():N}");
        Directory.CreateDirectory(tempFolder);
        try
        {
            using var output = new PdfDocument();
            for (int i = 0; i < paths.Count; i++)
            {
                token.ThrowIfCancellationRequested();
                string path = paths[i];
                // The percent is the share of files already started, using integer division: three
                // files report 0, 33 and 66, then 100 before saving.
                progress?.Report((i * 100 / paths.Count, $"{Path.GetFileName(path)} dönüştürülüyor..."));
                string extension = Path.GetExtension(path).ToLowerInvariant();
                if (extension == ".pdf")
                    ImportPdf(output, path);
                else if (ImageExtensions.Contains(extension))
                    AddImagePage(output, path);
                else
                {
                    // Only Excel files swap in a prepared copy; Word and other files are converted
                    // directly from the original path.
                    string source = path;
                    if (ExcelExtensions.Contains(extension))
                        source = PrepareWorkbook(path, options, tempFolder, token);
                    ImportPdf(output, Convert(source, "pdf", tempFolder, token));
                }
            }
            // This last check stops a cancellation that arrives after the final file from writing
            // the output.
            token.ThrowIfCancellationRequested();
            progress?.Report((100, "PDF kaydediliyor..."));
            output.Save(outputPath);
        }
        finally
        {
            // Cleanup errors are swallowed so they cannot replace the original exception or turn a
            // successful save into a failure.
            try { Directory.Delete(tempFolder, true); }
            catch { }
        }
    }

    private static void ImportPdf(PdfDocument output, string path)
    {
        // Import mode is required to copy pages into another document.
        using var source = PdfReader.Open(path, PdfDocumentOpenMode.Import);
        foreach (var page in source.Pages)
            output.AddPage(page);
    }

    private static void AddImagePage(PdfDocument output, string path)
    {
        using var image = XImage.FromFile(path);
        var page = output.AddPage();
        // The page is exactly the image's size in points, so the image at (0, 0) fills it. A
        // 1200-pixel-wide image at 96 dpi gives a 900-point page.
        page.Width = XUnit.FromPoint(image.PointWidth);
        page.Height = XUnit.FromPoint(image.PointHeight);
        using var gfx = XGraphics.FromPdfPage(page);
        gfx.DrawImage(image, 0, 0, image.PointWidth, image.PointHeight);
    }

    /// <summary>
    /// Applies the Excel options to a temporary .xlsx copy; an .xls is first turned into .xlsx.
    /// </summary>
    private static string PrepareWorkbook(string path, NewPdfCreationOptions options, string tempFolder, CancellationToken token)
    {
        // An .xls becomes an .xlsx inside tempFolder through soffice. Other workbooks get a
        // Guid-named copy with the same extension, so the original file is never modified.
        string copy = Path.GetExtension(path).Equals(".xls", StringComparison.OrdinalIgnoreCase)
            ? Convert(path, "xlsx", tempFolder, token)
            : Path.Combine(tempFolder, Guid.NewGuid().ToString("N") + Path.GetExtension(path));
        // A converted .xls already exists in the folder, so only the plain copy is made here.
        if (copy != path && !File.Exists(copy))
            File.Copy(path, copy);

        using var workbook = new XLWorkbook(copy);
        foreach (var sheet in workbook.Worksheets)
        {
            // Autofit runs before the width estimate below, so the orientation choice uses the
            // fitted widths.
            if (options.AutoFitExcelColumns)
                sheet.ColumnsUsed().AdjustToContents();
            // FitToPages(1, 0) asks for one page wide and any number of pages tall.
            if (options.FitExcelToPageWidth)
                sheet.PageSetup.FitToPages(1, 0);
            if (options.AutoOrientExcelPages)
            {
                // Column widths are in characters of about 7 px at 96 dpi, 5.25 pt. An A4 portrait
                // page with the default 0.7 inch margins leaves 494 pt.
                double width = sheet.ColumnsUsed().Sum(column => column.Width) * 5.25;
                // Ten columns of width 12 give 120 * 5.25 = 630 points, which is over 494, so the
                // sheet turns landscape.
                if (width > 494)
                    sheet.PageSetup.PageOrientation = XLPageOrientation.Landscape;
            }
        }
        // Saving here comes before the Open XML step, which reopens and edits the saved file.
        workbook.Save();
        if (options.FitExcelToPageWidth)
        {
            // ClosedXML keeps a fitToPage="false" it finds (LibreOffice writes one), and the fit
            // is then ignored.
            using var document = SpreadsheetDocument.Open(copy, true);
            // Sets fitToPage on every worksheet part, creating the sheet properties element if
            // missing. The editable document saves its changes when disposed.
            foreach (var part in document.WorkbookPart!.WorksheetParts)
                (part.Worksheet.SheetProperties ??= new()).PageSetupProperties = new PageSetupProperties { FitToPage = true };
        }
        return copy;
    }

    /// <summary>
    /// Runs soffice to convert a file into tempFolder and returns the written file's path. A
    /// cancellation kills the running soffice.
    /// </summary>
    private static string Convert(string path, string format, string tempFolder, CancellationToken token)
    {
        // Each conversion writes into its own Guid subfolder, so the result path is predictable
        // and two inputs with the same base name cannot overwrite each other.
        string outDir = Path.Combine(tempFolder, Guid.NewGuid().ToString("N"));
        var info = new ProcessStartInfo("soffice")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // ArgumentList passes each argument separately, so paths with spaces need no quoting.
        // UserInstallation takes the profile location as a file URL.
        foreach (var arg in new[] { $"-env:UserInstallation=file://{Path.Combine(outDir, "profile")}", "--headless",
                                    "--convert-to", format, "--outdir", outDir, path })
            info.ArgumentList.Add(arg);

        Process process;
        try
        {
            // A failure to start, for example when soffice is not on the PATH, is rethrown with a
            // message saying LibreOffice is needed.
            process = Process.Start(info)!;
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("Word ve Excel dosyaları için LibreOffice gerekir (soffice başlatılamadı).", ex);
        }
        using (process)
        using (token.Register(() => { try { process.Kill(true); } catch { } }))
        {
            // Standard error is kept for the failure message; standard output is read and
            // discarded.
            string error = process.StandardError.ReadToEnd();
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // After a cancellation kill, this throws OperationCanceledException instead of
            // reporting a missing output file.
            token.ThrowIfCancellationRequested();
            // soffice names its output after the input with the new extension, so report.xlsx
            // converted to pdf becomes outDir/report.pdf.
            string result = Path.Combine(outDir, Path.GetFileNameWithoutExtension(path) + "." + format);
            // The exit code is not checked; success is judged only by the output file existing.
            if (!File.Exists(result))
                throw new InvalidOperationException($"{Path.GetFileName(path)} dönüştürülemedi. {error}".Trim());
            return result;
        }
    }
}
