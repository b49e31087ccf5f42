/*
 * Burns annotations into a PDF: it opens the source in modify mode, groups the annotations by page
 * and drops any whose page index is out of range. On each page it first draws highlights, shapes,
 * pencil strokes and callouts onto the content through a transform from shown-page coordinates.
 * Only after that graphics object is disposed are notes added as PDF Text annotations, and then
 * the file is saved. With no annotations the source is copied unchanged.
 */
using IxmeTo.Models;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.IO;

namespace IxmeTo.Services;

/// <summary>
/// Annotasyonları PDF içine kalıcı olarak gömer.
///
/// Vurgu, çizim ve kalem annotasyonları XGraphics ile sayfa içeriği üzerine çizilir;
/// not (sticky) annotasyonlar ise sayfa üzerinde standart PDF Text annotation olarak
/// eklenir. Bu sayede vurgular diğer PDF okuyucularda baskı sonrası bile görünür olur.
/// </summary>
public sealed class AnnotationService : IAnnotationService
{
    public void ApplyAnnotations(string sourcePath, string outputPath, IReadOnlyList<AnnotationModel> annotations)
    {
        if (!File.Exists(sourcePath))
            throw new FileNotFoundException("Kaynak bulunamadı: " + sourcePath);

        // Annotasyon yoksa direkt kopyala
        if (annotations.Count == 0)
        {
            // When both paths name the same file, compared without case, the file already is the
            // result, so no copy is made.
            if (!string.Equals(sourcePath, outputPath, StringComparison.OrdinalIgnoreCase))
                File.Copy(sourcePath, outputPath, overwrite: true);
            return;
        }

        using PdfDocument doc = PdfReader.Open(sourcePath, PdfDocumentOpenMode.Modify);

        // Sayfaya göre grupla
        var byPage = new Dictionary<int, List<AnnotationModel>>();
        foreach (var ann in annotations)
        {
            // Page indices must lie in [0, PageCount); in a 5-page document, index 5 or -1 is
            // skipped without error.
            if (ann.PageIndex < 0 || ann.PageIndex >= doc.PageCount) continue;
            if (!byPage.TryGetValue(ann.PageIndex, out var list))
                byPage[ann.PageIndex] = list = new List<AnnotationModel>();
            list.Add(ann);
        }

        foreach (var (pageIndex, list) in byPage)
        {
            var page = doc.Pages[pageIndex];

            // Vurgu/Çizim/Kalem önce
            using (var gfx = ShownPageGraphics(page))
            {
                foreach (var ann in list)
                {
                    // Note, and any type not listed, matches no case and draws nothing here.
                    switch (ann.Type)
                    {
                        case AnnotationType.Highlight:
                            DrawHighlight(gfx, ann);
                            break;
                        case AnnotationType.Drawing:
                            DrawDrawing(gfx, ann);
                            break;
                        case AnnotationType.Pencil:
                            DrawPencil(gfx, ann);
                            break;
                        case AnnotationType.Callout:
                            DrawCallout(gfx, ann);
                            break;
                    }
                }
            }

            // Not annotation'larını PDF Annotation objeleri olarak ekle
            foreach (var ann in list)
            {
                // Notes are added after the drawing graphics is disposed, so they become separate
                // annotation objects rather than page content.
                if (ann.Type == AnnotationType.Note)
                    AddStickyNote(page, ann);
            }
        }

        doc.Save(outputPath);
    }

    /// <summary>
    /// Graphics in the points of the page as shown (y from the top): on a page with /Rotate they
    /// are turned back onto the unrotated page, so marks land where they were made.
    /// </summary>
    internal static XGraphics ShownPageGraphics(PdfPage page)
    {
        var gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
        gfx.MultiplyTransform(ShownToPage(page));
        return gfx;
    }

    /// <summary>
    /// Maps a shown point to the unrotated page by rotating and then translating. For Rotate 90 the
    /// angle is -90, so (x, y) becomes (y, -x) and then (y, height - x). Any value other than 90,
    /// 180 or 270 gives the identity.
    /// </summary>
    private static XMatrix ShownToPage(PdfPage page)
    {
        double width = page.Width.Point, height = page.Height.Point;
        var (angle, dx, dy) = page.Rotate switch { 90 => (-90, 0, height), 180 => (180, width, height), 270 => (90, width, 0), _ => (0, 0.0, 0.0) };
        var matrix = XMatrix.Identity;
        matrix.RotateAppend(angle);
        matrix.TranslateAppend(dx, dy);
        return matrix;
    }

    private static void DrawHighlight(XGraphics gfx, AnnotationModel a)
    {
        // A zero or negative size draws nothing.
        if (a.Width <= 0 || a.Height <= 0) return;
        // An alpha of 0.35 becomes byte 89 (0.35 × 255 = 89.25, truncated), so the text under the
        // box stays visible.
        var color = ParseHexWithAlpha(a.Color, 0.35);
        var brush = new XSolidBrush(color);
        gfx.DrawRectangle(brush, new XRect(a.X, a.Y, a.Width, a.Height));
    }

    private static void DrawDrawing(XGraphics gfx, AnnotationModel a)
    {
        if (a.Width <= 0 || a.Height <= 0) return;
        var color = ParseHex(a.Color);
        // The stroke is at least 0.5 pt, so a zero or negative thickness still draws a thin line.
        var pen = new XPen(color, System.Math.Max(0.5, a.StrokeThickness));

        // The comparison ignores case, and a null ShapeKind matches nothing and falls through to
        // the rectangle.
        if (string.Equals(a.ShapeKind, "Ellipse", StringComparison.OrdinalIgnoreCase))
        {
            gfx.DrawEllipse(pen, new XRect(a.X, a.Y, a.Width, a.Height));
        }
        else if (string.Equals(a.ShapeKind, "Line", StringComparison.OrdinalIgnoreCase))
        {
            // First two points are the line endpoints
            if (a.Points.Count >= 2)
                gfx.DrawLine(pen, a.X + a.Points[0].X, a.Y + a.Points[0].Y,
                                  a.X + a.Points[1].X, a.Y + a.Points[1].Y);
            else
                gfx.DrawLine(pen, a.X, a.Y, a.X + a.Width, a.Y + a.Height);
        }
        else // Rectangle or default
        {
            gfx.DrawRectangle(pen, new XRect(a.X, a.Y, a.Width, a.Height));
        }
    }

    private static void DrawPencil(XGraphics gfx, AnnotationModel a)
    {
        // Fewer than two points cannot form a stroke, so nothing is drawn.
        if (a.Points.Count < 2) return;
        var color = ParseHex(a.Color);
        var pen = new XPen(color, System.Math.Max(0.5, a.StrokeThickness))
        {
            LineCap = XLineCap.Round,
            LineJoin = XLineJoin.Round,
        };
        // Points are offsets from (X, Y) and are made absolute before drawing.
        var pts = a.Points.Select(p => new XPoint(a.X + p.X, a.Y + p.Y)).ToArray();
        gfx.DrawLines(pen, pts);
    }

    private static void DrawCallout(XGraphics gfx, AnnotationModel a)
    {
        if (a.Width <= 0 || a.Height <= 0) return;
        var color = ParseHex(a.Color);
        var pen = new XPen(color, System.Math.Max(0.5, a.StrokeThickness));
        var fill = new XSolidBrush(XColor.FromArgb(248, 255, 251, 235));
        var rect = new XRect(a.X, a.Y, a.Width, a.Height);
        // The leader line runs from the anchor to the box's left edge, at most 24 pt below its
        // top; with Height 10 it ends at Y + 10.
        gfx.DrawLine(pen, a.AnchorX, a.AnchorY, a.X, a.Y + System.Math.Min(a.Height, 24));
        gfx.DrawRectangle(pen, fill, rect);

        if (!string.IsNullOrWhiteSpace(a.Text))
        {
            var font = new XFont("Arial", 11);
            var textBrush = new XSolidBrush(XColors.Black);
            // Text is inset 6 pt on each side, so the width shrinks by 12 with a floor of 1; a 20
            // pt wide box leaves 8 pt.
            var padded = new XRect(a.X + 6, a.Y + 6, System.Math.Max(1, a.Width - 12), System.Math.Max(1, a.Height - 12));
            DrawWrappedText(gfx, a.Text, font, textBrush, padded);
        }
    }

    private static void DrawWrappedText(XGraphics gfx, string content, XFont font, XBrush brush, XRect rect)
    {
        const double lineScale = 1.25;
        // For an 11 pt font the line height is 13.75; the floor of 10 only applies to fonts under
        // 8 pt.
        var lineHeight = System.Math.Max(font.Size * lineScale, 10);
        var y = rect.Y;

        foreach (var line in BuildWrappedLines(gfx, content, font, rect.Width))
        {
            // The check uses the line's top, so a line starting just above the bottom is still
            // drawn and may spill past the box.
            if (y > rect.Bottom) break;

            gfx.DrawString(line, font, brush,
                new XRect(rect.X, y, rect.Width, lineHeight),
                XStringFormats.TopLeft);

            y += lineHeight;
        }
    }

    /// <summary>
    /// Splits CRLF- or LF-separated text into paragraphs and yields an empty string for each blank
    /// one. Words are added greedily while the measured width fits. Runs of spaces collapse, and a
    /// word wider than maxWidth goes on a line of its own without being broken.
    /// </summary>
    internal static IEnumerable<string> BuildWrappedLines(XGraphics gfx, string content, XFont font, double maxWidth)
    {
        var normalized = content.Replace("\r\n", "\n");
        foreach (var paragraph in normalized.Split('\n'))
        {
            if (string.IsNullOrEmpty(paragraph))
            {
                yield return string.Empty;
                continue;
            }

            var words = paragraph.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var current = string.Empty;
            foreach (var word in words)
            {
                var candidate = string.IsNullOrEmpty(current)
                    ? word
                    : $"{current} {word}";
                var size = gfx.MeasureString(candidate, font);
                // An empty current accepts any word, so an overlong word never loops or vanishes.
                if (size.Width <= maxWidth || string.IsNullOrEmpty(current))
                {
                    current = candidate;
                    continue;
                }

                yield return current;
                current = word;
            }

            if (!string.IsNullOrEmpty(current))
                yield return current;
        }
    }

    private static void AddStickyNote(PdfPage page, AnnotationModel a)
    {
        // PdfSharp koordinat sistemi (altından), AnnotationModel UI koordinatı (üstten) -> çevir
        var pageHeight = page.Height.Point;
        // Without an author the title falls back to a fixed label, and a null text becomes empty
        // contents.
        var annotation = new PdfTextAnnotation
        {
            Contents = a.Text ?? string.Empty,
            Title    = a.Author ?? "IxmeTo",
            Icon     = PdfTextAnnotationIcon.Comment,
            Color    = ParseHex(a.Color),
            Open     = true,
        };

        // PdfSharp Rect: LLX, LLY, URX, URY (lower-left y, upper-right y)
        double anchorX = a.AnchorX > 0 ? a.AnchorX : a.X;
        // Each anchor coordinate falls back on its own to X or Y when it is zero or negative.
        double anchorY = a.AnchorY > 0 ? a.AnchorY : a.Y;
        // The anchor goes through the same rotation as the drawn marks, so the note sits where it
        // was placed on screen.
        var anchor = ShownToPage(page).Transform(new XPoint(anchorX, anchorY));
        double llx = anchor.X;
        // PDF y grows upward; with height 842 and anchor y 100, ury is 742 and lly is 720, giving
        // a 22 × 22 box hanging below the anchor.
        double ury = pageHeight - anchor.Y;        // üstten -> alttan
        double lly = ury - 22;                     // 22pt ikon
        annotation.Rectangle = new PdfRectangle(new XRect(llx, lly, 22, 22));
        annotation.Flags = PdfAnnotationFlags.NoRotate; // upright at the anchor on a rotated page
        page.Annotations.Add(annotation);
    }

    private static XColor ParseHex(string hex)
    {
        // A colour needs '#' and at least six hex digits after it. Shorter or unmarked input gives
        // the fixed fallback, and characters past the seventh are ignored.
        if (string.IsNullOrEmpty(hex) || hex[0] != '#' || hex.Length < 7)
            return XColor.FromArgb(255, 0xFF, 0xEB, 0x3B);
        try
        {
            byte r = System.Convert.ToByte(hex.Substring(1, 2), 16);
            byte g = System.Convert.ToByte(hex.Substring(3, 2), 16);
            byte b = System.Convert.ToByte(hex.Substring(5, 2), 16);
            return XColor.FromArgb(r, g, b);
        }
        catch
        {
            // Non-hex digits make ToByte throw, and the colour falls back to yellow.
            return XColors.Yellow;
        }
    }

    private static XColor ParseHexWithAlpha(string hex, double alpha)
    {
        var c = ParseHex(hex);
        // Alpha is clamped to 0–255 before the cast, so values outside 0–1 cannot wrap around.
        return XColor.FromArgb((byte)System.Math.Clamp(alpha * 255, 0, 255), c.R, c.G, c.B);
    }
}
