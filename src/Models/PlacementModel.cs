namespace IxmeTo.Models;

/// <summary>
/// A text, date, image or signature item on a page, in PDF points with y from the top. A
/// placement with ImagePath draws the image, otherwise Text at a font size of Height * 0.7.
/// </summary>
public sealed class PlacementModel
{
    public int PageIndex { get; set; }
    public string? Text { get; set; }
    public string? ImagePath { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
}
