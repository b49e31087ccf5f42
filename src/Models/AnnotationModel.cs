using Avalonia;

namespace IxmeTo.Models;

public enum AnnotationType { Highlight, Drawing, Pencil, Callout, Note }

/// <summary>
/// One annotation in PDF points, y from the top of the page.
/// </summary>
public sealed class AnnotationModel
{
    public int PageIndex { get; set; }
    public AnnotationType Type { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public string Color { get; set; } = "#FFEB3B";
    public double StrokeThickness { get; set; } = 2;
    public string ShapeKind { get; set; } = "Rectangle";
    /// <summary>Offsets from X/Y.</summary>
    public List<Point> Points { get; set; } = new();
    public double AnchorX { get; set; }
    public double AnchorY { get; set; }
    public string? Text { get; set; }
    public string? Author { get; set; }
}
