/*
 * Shared setup and fixtures for the test assembly. It registers the font resolver, builds a
 * headless Avalonia app with real Skia drawing and its own settings folder, and shows a view model
 * in a MainWindow. It also writes PNG and PDF inputs into fresh temporary folders, and PageTexts
 * reads results back with PdfPig. Parallel runs are turned off because the tests share the UI
 * thread and the process-wide config variable.
 */
using Avalonia;
using Avalonia.Headless;
using IxmeTo.Services;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

[assembly: AvaloniaTestApplication(typeof(IxmeTo.Tests.TestApp))]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace IxmeTo.Tests;

public static class TestApp
{
    /// <summary>
    /// The resolver is registered when the class is first used, before any PdfSharp drawing in
    /// MakePdf.
    /// </summary>
    static TestApp() => LiberationFontResolver.Register();

    /// <summary>Settings go to a folder of the test run's own, not the user's.</summary>
    public static AppBuilder BuildAvaloniaApp()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("ixmeto_config").FullName);
        // Headless drawing is turned off so rendered pages have real pixel sizes.
        return AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
    }

    /// <summary>A view model shown in a MainWindow, as the program joins them (pickers, clipboard).</summary>
    public static (IxmeTo.ViewModels.MainWindowViewModel Vm, IxmeTo.Views.MainWindow Window) ShowWindow(string? pdf = null)
    {
        var vm = new IxmeTo.ViewModels.MainWindowViewModel();
        // The DataContext is set before Show and the file is opened after, so the window is
        // already bound when the document arrives.
        var window = new IxmeTo.Views.MainWindow { DataContext = vm };
        window.Show();
        if (pdf != null) vm.OpenFile(pdf);
        return (vm, window);
    }

    public static string MakePng(string folder, int width, int height)
    {
        using var bitmap = new SkiaSharp.SKBitmap(width, height);
        bitmap.Erase(SkiaSharp.SKColors.Red);
        string path = Path.Combine(folder, $"img{Guid.NewGuid():N}.png");
        using (var data = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
            File.WriteAllBytes(path, data.ToArray());
        return path;
    }

    /// <summary>The text of each page, read by PdfPig.</summary>
    public static string[] PageTexts(string pdf)
    {
        using var doc = UglyToad.PdfPig.PdfDocument.Open(pdf);
        // Words are joined with single spaces, so tabs and line breaks within a page collapse.
        return doc.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))).ToArray();
    }

    public static string TempFolder() => Directory.CreateTempSubdirectory("ixmeto_test").FullName;

    /// <summary>A PDF with one page a line of words; each page (width, height) in points.</summary>
    public static string MakePdf(string folder, string[] pageTexts, (double W, double H)[]? sizes = null)
    {
        using var doc = new PdfDocument();
        for (int i = 0; i < pageTexts.Length; i++)
        {
            // Without sizes, each page is 595 by 842 points. Otherwise sizes is read by page index
            // and needs one entry per page.
            var page = doc.AddPage();
            (page.Width, page.Height) = sizes == null ? (XUnit.FromPoint(595), XUnit.FromPoint(842)) : (XUnit.FromPoint(sizes[i].W), XUnit.FromPoint(sizes[i].H));
            using var gfx = XGraphics.FromPdfPage(page);
            double y = 100;
            // Lines start at y 100 and step 24 down, and tab-separated cells start at x 72 and
            // step 150 right, so PdfPig sees separate columns. An empty page text draws only an
            // empty string, which leaves that page with no words.
            foreach (var line in pageTexts[i].Split('\n'))
            {
                double x = 72;
                foreach (var cell in line.Split('\t'))
                {
                    gfx.DrawString(cell, new XFont("Arial", 12), XBrushes.Black, x, y);
                    x += 150;
                }
                y += 24;
            }
        }
        string path = Path.Combine(folder, $"doc{Guid.NewGuid():N}.pdf");
        doc.Save(path);
        return path;
    }
}
