using PdfSharp.Fonts;

namespace IxmeTo.Services;

/// <summary>
/// PDFsharp on Linux finds no fonts by itself: "Liberation Serif" and "Liberation Mono" are mapped
/// to their own files of the fonts-liberation package, every other family, Arial included, to
/// Liberation Sans.
/// </summary>
public sealed class LiberationFontResolver : IFontResolver
{
    internal const string Folder = "/usr/share/fonts/truetype/liberation";

    public static void Register()
    {
        if (GlobalFontSettings.FontResolver == null)
            GlobalFontSettings.FontResolver = new LiberationFontResolver();
    }

    public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) =>
        new((familyName is "Liberation Serif" or "Liberation Mono" ? familyName.Replace(" ", "") : "LiberationSans") + "-" + (bold, italic) switch
        {
            (true, true) => "BoldItalic",
            (true, false) => "Bold",
            (false, true) => "Italic",
            _ => "Regular",
        });

    public byte[] GetFont(string faceName) =>
        File.ReadAllBytes(Path.Combine(Folder, faceName + ".ttf"));
}
