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
    /// <summary>Settings go to a folder of the test run's own, not the user's.</summary>
    public static AppBuilder BuildAvaloniaApp()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("ixmeto_config").FullName);
        LiberationFontResolver.Register();
        return AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
    }

    public static string TempFolder() => Directory.CreateTempSubdirectory("ixmeto_test").FullName;

    /// <summary>A PDF with one page a line of words; each page (width, height) in points.</summary>
    public static string MakePdf(string folder, string[] pageTexts, (double W, double H)[]? sizes = null)
    {
        using var doc = new PdfDocument();
        for (int i = 0; i < pageTexts.Length; i++)
        {
            var page = doc.AddPage();
            (page.Width, page.Height) = sizes == null ? (XUnit.FromPoint(595), XUnit.FromPoint(842)) : (XUnit.FromPoint(sizes[i].W), XUnit.FromPoint(sizes[i].H));
            using var gfx = XGraphics.FromPdfPage(page);
            double y = 100;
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
