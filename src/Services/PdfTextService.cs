using System.Globalization;
using System.Text;
using Avalonia;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace IxmeTo.Services;

public sealed record SearchHit(int PageIndex, Rect Bounds);

/// <summary>
/// Reads text with PdfPig. Words are grouped into rows by their vertical position; a gap wider
/// than the word height separates table cells.
/// </summary>
public static class PdfTextService
{
    private static readonly CultureInfo Turkish = new("tr-TR");

    public static string GetPageText(byte[] pdf, int pageIndex, bool asTable = false)
    {
        using var doc = PdfDocument.Open(pdf);
        return PageText(doc.GetPage(pageIndex + 1), asTable);
    }

    public static string GetDocumentText(byte[] pdf)
    {
        using var doc = PdfDocument.Open(pdf);
        return string.Join("\n\n", doc.GetPages().Select(page => PageText(page, false))).Trim();
    }

    private static string PageText(Page page, bool asTable) =>
        string.Join("\n", GetRows(page).Select(row => string.Concat(row.Select((word, i) =>
            (i == 0 ? "" : asTable && word.BoundingBox.Left - row[i - 1].BoundingBox.Right > word.BoundingBox.Height ? "\t" : " ") + word.Text))));

    private static List<List<Word>> GetRows(Page page)
    {
        var rows = new List<List<Word>>();
        foreach (var word in page.GetWords().OrderByDescending(w => w.BoundingBox.Centroid.Y))
        {
            var row = rows.LastOrDefault();
            if (row != null && Math.Abs(row[0].BoundingBox.Centroid.Y - word.BoundingBox.Centroid.Y) < row[0].BoundingBox.Height / 2)
                row.Add(word);
            else
                rows.Add([word]);
        }
        return rows.Select(row => row.OrderBy(w => w.BoundingBox.Left).ToList()).ToList();
    }

    /// <summary>
    /// Finds the query on every page, ignoring case by Turkish rules (İ/i, I/ı). Returns null when
    /// the document has no text at all. A hit's bounds cover the words it spans, in points with y
    /// from the top.
    /// </summary>
    public static List<SearchHit>? Search(byte[] pdf, string query)
    {
        using var doc = PdfDocument.Open(pdf);
        var hits = new List<SearchHit>();
        bool anyText = false;
        string needle = query.Trim().ToLower(Turkish);
        foreach (var page in doc.GetPages())
        {
            var words = GetRows(page).SelectMany(row => row).ToList();
            anyText |= words.Count > 0;
            var starts = new List<int>();
            var builder = new StringBuilder();
            foreach (var word in words)
            {
                if (builder.Length > 0) builder.Append(' ');
                starts.Add(builder.Length);
                builder.Append(word.Text);
            }
            string text = builder.ToString().ToLower(Turkish);
            for (int at = text.IndexOf(needle, StringComparison.Ordinal); needle.Length > 0 && at >= 0; at = text.IndexOf(needle, at + needle.Length, StringComparison.Ordinal))
            {
                int first = starts.FindLastIndex(s => s <= at), last = starts.FindLastIndex(s => s < at + needle.Length);
                var boxes = words.GetRange(first, last - first + 1).Select(w => w.BoundingBox).ToList();
                double left = boxes.Min(b => b.Left), top = boxes.Max(b => b.Top);
                hits.Add(new SearchHit(page.Number - 1, new Rect(left, page.Height - top, boxes.Max(b => b.Right) - left, top - boxes.Min(b => b.Bottom))));
            }
        }
        return anyText ? hits : null;
    }
}
