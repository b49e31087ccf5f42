namespace IxmeTo.Models;

/// <summary>
/// An open PDF: Content holds the current bytes with page edits applied; annotations and
/// placements wait in their lists until the document is saved.
/// </summary>
public sealed class PdfDocumentModel
{
    public string FilePath { get; set; } = string.Empty;
    public byte[] Content { get; set; } = [];
    public int PageCount { get; set; }
    public List<AnnotationModel> Annotations { get; } = new();
    public List<PlacementModel> Placements { get; } = new();
}
