using PdfSharp.Fonts;

namespace IxmeTo.Services;

/// <summary>
/// PDFsharp on Linux finds no fonts by itself: every family, Arial included, is mapped to the
/// Liberation Sans files of the fonts-liberation package.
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
        new((bold, italic) switch
        {
            (true, true) => "BoldItalic",
            (true, false) => "Bold",
            (false, true) => "Italic",
            _ => "Regular",
        });

    public byte[] GetFont(string faceName) =>
        File.ReadAllBytes(Path.Combine(Folder, $"LiberationSans-{faceName}.ttf"));
}
