/*
 * Describes one source file by its path, deriving a file name, folder, type label and size text.
 * The label and size are computed once in the constructor, so later changes to the file do not
 * show.
 */
namespace IxmeTo.Models;

/// <summary>
/// Yeni birlestirme merkezinde listelenen tek dosya kaynagi.
/// </summary>
public sealed class NewPdfSourceItem
{
    public string FilePath { get; }

    public string FileName => Path.GetFileName(FilePath);

    /// <summary>
    /// A root path has no parent directory and yields null, which is shown as an empty string.
    /// </summary>
    public string DirectoryName => Path.GetDirectoryName(FilePath) ?? string.Empty;

    public string TypeLabel { get; }

    public string Detail { get; }

    public NewPdfSourceItem(string filePath)
    {
        FilePath = filePath;
        TypeLabel = GetTypeLabel(Path.GetExtension(filePath));
        Detail = GetFileDetail(filePath);
    }

    private static string GetTypeLabel(string extension)
    {
        // Unlisted extensions fall back to their upper-cased form without the dot, so ".csv"
        // becomes "CSV" and no extension gives an empty label.
        return extension.ToLowerInvariant() switch
        {
            ".pdf" => "PDF",
            ".jpg" or ".jpeg" => "JPG",
            ".png" => "PNG",
            ".bmp" => "BMP",
            ".tif" or ".tiff" => "TIFF",
            ".doc" or ".rtf" or ".docx" => "WORD",
            ".xls" or ".xlsx" or ".xlsm" => "EXCEL",
            _ => extension.TrimStart('.').ToUpperInvariant(),
        };
    }

    private static string GetFileDetail(string filePath)
    {
        try
        {
            var file = new FileInfo(filePath);
            // For example, 1,572,864 bytes gives "1.5 MB" and 2,048 bytes gives "2 KB".
            return file.Length switch
            {
                >= 1024 * 1024 => $"{file.Length / 1024d / 1024d:0.0} MB",
                >= 1024 => $"{file.Length / 1024d:0} KB",
                _ => $"{file.Length} B",
            };
        }
        catch
        {
            // A missing or unreadable file gives an empty detail, so the constructor does not
            // throw.
            return string.Empty;
        }
    }
}
