using Avalonia.Media.Imaging;
using IxmeTo.Models;
using PDFtoImage;
using SkiaSharp;

namespace IxmeTo.Services;

/// <summary>
/// Renders pages with PDFtoImage (PDFium). A zoom of 1 draws one pixel per PDF point.
/// </summary>
public static class PageRenderer
{
    public static SKBitmap Render(byte[] pdf, int pageIndex, double zoom) =>
        Conversion.ToImage(pdf, pageIndex, options: new RenderOptions(Dpi: Math.Max(1, (int)Math.Round(72 * zoom)), WithAnnotations: true, BackgroundColor: SKColors.White));

    public static Bitmap RenderBitmap(byte[] pdf, int pageIndex, double zoom)
    {
        using var image = Render(pdf, pageIndex, zoom);
        return ToBitmap(image);
    }

    public static Bitmap ToBitmap(SKBitmap image)
    {
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return new Bitmap(data.AsStream());
    }

    /// <summary>Page sizes in points, as the pages are shown (rotation included).</summary>
    public static List<(double Width, double Height)> GetPageSizes(byte[] pdf) =>
        Conversion.GetPageSizes(pdf).Select(s => ((double)s.Width, (double)s.Height)).ToList();

    /// <summary>
    /// The document's bytes with its pending annotations applied by the same code that writes
    /// them on save, so what is shown is what is saved.
    /// </summary>
    public static byte[] WithAnnotations(PdfDocumentModel document, IAnnotationService annotationService)
    {
        if (document.Annotations.Count == 0) return document.Content;
        string source = Path.GetTempFileName(), output = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(source, document.Content);
            annotationService.ApplyAnnotations(source, output, document.Annotations);
            return File.ReadAllBytes(output);
        }
        finally
        {
            File.Delete(source);
            File.Delete(output);
        }
    }
}
