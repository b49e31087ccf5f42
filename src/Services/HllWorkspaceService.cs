/*
 * Packs a PDF and a JSON manifest into one zip archive and unpacks them again. Saving builds the
 * archive in the temp folder, then copies it over the target path, and always tries to delete the
 * temp file afterwards. Loading extracts the PDF into a fresh temp directory and reads the
 * manifest back with the same camel-case options, so property names match between save and load.
 */
using System.IO.Compression;
using System.Text.Json;
using IxmeTo.Models;

namespace IxmeTo.Services;

public sealed class HllWorkspaceService
{
    private const string PdfEntryName = "document.pdf";
    private const string ManifestEntryName = "workspace.json";

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    public string SaveWorkspace(string workspacePath, string pdfPath, HllWorkspaceModel model)
    {
        // the target folder must exist before the final copy.
        Directory.CreateDirectory(Path.GetDirectoryName(workspacePath)!);
        // the "N" format gives 32 hex digits without dashes, so each save gets its own temp name.
        string tempPath = Path.Combine(Path.GetTempPath(), $"caldarix_workspace_{Guid.NewGuid():N}.hll");
        try
        {
            // the archive is finished only when it is disposed at the end of this block, so the
            // copy below must come after it.
            using (ZipArchive archive = ZipFile.Open(tempPath, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(pdfPath, PdfEntryName, CompressionLevel.Optimal);
                ZipArchiveEntry manifestEntry = archive.CreateEntry(ManifestEntryName, CompressionLevel.Optimal);
                using Stream manifestStream = manifestEntry.Open();
                JsonSerializer.Serialize(manifestStream, model, JsonOptions);
            }

            // the existing workspace is overwritten only once a complete archive exists.
            File.Copy(tempPath, workspacePath, true);
            return workspacePath;
        }
        finally
        {
            // a failed delete is ignored so it cannot mask the save's result or its exception.
            try
            {
                File.Delete(tempPath);
            }
            catch
            {
            }
        }
    }

    // hll içindeki belge ayrı bir temp dosyasına çıkıyor.
    public LoadedHllWorkspace LoadWorkspace(string workspacePath)
    {
        if (!File.Exists(workspacePath))
        {
            throw new FileNotFoundException("Çalışma dosyası bulunamadı: " + workspacePath);
        }

        // each load gets a new directory, so loading the same file twice does not collide.
        string extractDirectory = Path.Combine(Path.GetTempPath(), "IxmeTo", "workspace", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(extractDirectory);

        using ZipArchive archive = ZipFile.OpenRead(workspacePath);
        ZipArchiveEntry pdfEntry = archive.GetEntry(PdfEntryName)
            ?? throw new InvalidDataException("hll dosyasında belge PDF içeriği yok.");
        ZipArchiveEntry manifestEntry = archive.GetEntry(ManifestEntryName)
            ?? throw new InvalidDataException("hll dosyasında çalışma bilgisi yok.");

        // the PDF takes the workspace's file name, e.g. "plan.hll" becomes "plan.pdf".
        string extractedPdfPath = Path.Combine(extractDirectory, Path.GetFileNameWithoutExtension(workspacePath) + ".pdf");
        pdfEntry.ExtractToFile(extractedPdfPath, true);

        using Stream manifestStream = manifestEntry.Open();
        // a manifest holding JSON null yields an empty model instead.
        HllWorkspaceModel manifest = JsonSerializer.Deserialize<HllWorkspaceModel>(manifestStream, JsonOptions)
            ?? new HllWorkspaceModel();

        return new LoadedHllWorkspace(extractedPdfPath, workspacePath, manifest);
    }
}

public sealed record LoadedHllWorkspace(string PdfPath, string WorkspacePath, HllWorkspaceModel Manifest);
