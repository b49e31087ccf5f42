/*
 * Edits open PDFs with PDFsharp by working on the in-memory bytes in PdfDocumentModel.Content. The
 * page edits (rotate, delete, append) go through the private Edit helper, which reopens those
 * bytes, applies one change, and then either stores the result back in the model or writes it to a
 * file. Rotating and deleting also move or drop the model's annotations and placements so they
 * stay on the right page. SaveCopy stamps placements into a temporary file and hands that file to
 * IAnnotationService, which writes the final output with the annotations. Split and Protect both
 * begin with SaveCopy.
 */
using IxmeTo.Models;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace IxmeTo.Services;

/// <summary>
/// Page edits work on PdfDocumentModel.Content; SaveCopy writes it with placements stamped and
/// annotations applied.
/// </summary>
public sealed class DocumentService : IDocumentService
{
    private readonly IAnnotationService _annotationService;

    public DocumentService(IAnnotationService annotationService)
    {
        _annotationService = annotationService;
    }

    public PdfDocumentModel Open(string path)
    {
        var bytes = File.ReadAllBytes(path);
        // The file is opened in Import mode only to read the page count; Content keeps the file's
        // own bytes.
        using var doc = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Import);
        return new PdfDocumentModel { FilePath = path, Content = bytes, PageCount = doc.PageCount };
    }

    public void SaveCopy(PdfDocumentModel document, string outputPath)
    {
        // The Guid in the name keeps saves from sharing a temporary file. The finally block
        // deletes it even if the annotation pass throws.
        string temp = Path.Combine(Path.GetTempPath(), $"ixmeto_save_{Guid.NewGuid():N}.pdf");
        try
        {
            Edit(document, doc =>
            {
                // Placements on pages past the page count are skipped. Grouping by page opens one
                // graphics context per page: placements on pages 0, 0 and 2 open two contexts.
                foreach (var group in document.Placements.Where(p => p.PageIndex < doc.PageCount).GroupBy(p => p.PageIndex))
                {
                    using var gfx = AnnotationService.ShownPageGraphics(doc.Pages[group.Key]);
                    foreach (var p in group)
                        Stamp(gfx, p);
                }
            }, temp);
            // The stamped temporary file is the source, and annotations go only into the output
            // file, so Content and the model's lists stay as they were.
            _annotationService.ApplyAnnotations(temp, outputPath, document.Annotations);
        }
        finally
        {
            File.Delete(temp);
        }
    }

    private static void Stamp(XGraphics gfx, PlacementModel p)
    {
        var rect = new XRect(p.X, p.Y, p.Width, p.Height);
        // An image takes priority over text, so a placement with both draws only the image; an
        // empty Text draws nothing.
        if (p.ImagePath != null)
        {
            using var image = XImage.FromFile(p.ImagePath);
            gfx.DrawImage(image, rect);
        }
        else if (!string.IsNullOrEmpty(p.Text))
        {
            // The font is 0.7 of the box height, so a 24-point box gives 16.8-point text, centred
            // vertically and left-aligned in the box.
            gfx.DrawString(p.Text, new XFont("Arial", p.Height * 0.7), XBrushes.Black, rect, XStringFormats.CenterLeft);
        }
    }

    /// <summary>
    /// Turns the page as shown a quarter clockwise: a point (x, y) of the shown page of height H is
    /// at (H - y, x) after. The page's marks turn with it; callout boxes and placements stay upright
    /// and only their centre moves, a comment stays at its anchor.
    /// </summary>
    public void RotatePage(PdfDocumentModel document, int pageIndex)
    {
        // The callback sets this value, so it is the page height as shown before turning. A 595 x
        // 842 page with Rotate 90 gives 595, because the shown sides swap at 90 and 270.
        double height = 0;
        Edit(document, doc =>
        {
            var page = doc.Pages[pageIndex];
            height = page.Rotate % 180 == 0 ? page.Height.Point : page.Width.Point;
            // The modulo keeps Rotate at 0, 90, 180 or 270.
            page.Rotate = (page.Rotate + 90) % 360;
        });
        (double X, double Y) Upright(double x, double y, double width, double boxHeight) =>
            (height - y - (boxHeight + width) / 2, x + (width - boxHeight) / 2);
        // Upright keeps a box's size and moves its centre (x + w/2, y + h/2) to (H - y - h/2, x +
        // w/2). With H = 842, a 180 x 70 box at (100, 200) goes to (842 - 200 - 125, 100 + 55) =
        // (517, 155).
        foreach (var a in document.Annotations.Where(a => a.PageIndex == pageIndex))
        {
            // The anchor turns as a single point. A note's box then sits on the new anchor, while
            // a callout box keeps its size and turns only its centre.
            if (a.Type is AnnotationType.Callout or AnnotationType.Note)
            {
                (a.AnchorX, a.AnchorY) = (height - a.AnchorY, a.AnchorX);
                (a.X, a.Y) = a.Type == AnnotationType.Note ? (a.AnchorX, a.AnchorY) : Upright(a.X, a.Y, a.Width, a.Height);
                continue;
            }
            // Points are offsets inside the box, so each (px, py) becomes (old height - py, px).
            // a.Height still holds the old height here because the box is only reassigned on the
            // next line. A 50 x 30 box at (100, 200) with H = 842 becomes a 30 x 50 box at (612,
            // 100).
            a.Points = a.Points.Select(p => new Avalonia.Point(a.Height - p.Y, p.X)).ToList();
            (a.X, a.Y, a.Width, a.Height) = (height - a.Y - a.Height, a.X, a.Height, a.Width);
        }
        // Placements keep their width and height and move only by their centre.
        foreach (var p in document.Placements.Where(p => p.PageIndex == pageIndex))
            (p.X, p.Y) = Upright(p.X, p.Y, p.Width, p.Height);
    }

    /// <summary>
    /// The page's annotations and placements go with it; those of later pages move up one page.
    /// </summary>
    public void DeletePage(PdfDocumentModel document, int pageIndex)
    {
        // The page is removed from the bytes first, then the model lists follow.
        Edit(document, doc => doc.Pages.RemoveAt(pageIndex));
        document.Annotations.RemoveAll(a => a.PageIndex == pageIndex);
        document.Placements.RemoveAll(p => p.PageIndex == pageIndex);
        // Removal must come before the shift; otherwise items from the next page would drop to
        // pageIndex and be removed with it.
        foreach (var a in document.Annotations.Where(a => a.PageIndex > pageIndex)) a.PageIndex--;
        foreach (var p in document.Placements.Where(p => p.PageIndex > pageIndex)) p.PageIndex--;
    }

    public void AppendPages(PdfDocumentModel document, string pdfPath)
    {
        // Importing pages into another document needs Import mode, and the source stays open until
        // Edit has copied them. The new pages go at the end, so no annotation or placement index
        // moves.
        using var source = PdfReader.Open(pdfPath, PdfDocumentOpenMode.Import);
        Edit(document, doc =>
        {
            foreach (var page in source.Pages)
                doc.AddPage(page);
        });
    }

    public IReadOnlyList<string> Split(PdfDocumentModel document, string folder)
    {
        // Pages are written as name_1.pdf, name_2.pdf and so on, named after the open file, so
        // report.pdf gives report_1.pdf first.
        string name = Path.GetFileNameWithoutExtension(document.FilePath);
        string temp = Path.Combine(Path.GetTempPath(), $"ixmeto_split_{Guid.NewGuid():N}.pdf");
        SaveCopy(document, temp);
        // The saved copy, with placements and annotations applied, is read into memory so the
        // temporary file can be deleted before the pages are written.
        using var source = PdfReader.Open(new MemoryStream(File.ReadAllBytes(temp)), PdfDocumentOpenMode.Import);
        File.Delete(temp);
        var paths = new List<string>();
        for (int i = 0; i < source.PageCount; i++)
        {
            using var single = new PdfDocument();
            single.AddPage(source.Pages[i]);
            string path = Path.Combine(folder, $"{name}_{i + 1}.pdf");
            single.Save(path);
            paths.Add(path);
        }
        return paths;
    }

    public void Protect(PdfDocumentModel document, string outputPath, string password)
    {
        // The full copy is written first, then reopened in Modify mode and saved over the same
        // path with one password as both user and owner password.
        SaveCopy(document, outputPath);
        using var doc = PdfReader.Open(outputPath, PdfDocumentOpenMode.Modify);
        doc.SecuritySettings.UserPassword = password;
        doc.SecuritySettings.OwnerPassword = password;
        doc.Save(outputPath);
    }

    /// <summary>
    /// Opens Content for changes, then stores the result back in Content, or writes it to
    /// outputPath when one is given and leaves Content as it was.
    /// </summary>
    private static void Edit(PdfDocumentModel document, Action<PdfDocument> change, string? outputPath = null)
    {
        // When outputPath is given, the early return leaves Content and PageCount untouched, which
        // is what lets SaveCopy write without changing the model.
        using var doc = PdfReader.Open(new MemoryStream(document.Content), PdfDocumentOpenMode.Modify);
        change(doc);
        if (outputPath != null)
        {
            doc.Save(outputPath);
            return;
        }
        // PageCount is refreshed from the edited document so a delete or append keeps it in step
        // with Content.
        document.PageCount = doc.PageCount;
        using var output = new MemoryStream();
        doc.Save(output);
        document.Content = output.ToArray();
    }
}
