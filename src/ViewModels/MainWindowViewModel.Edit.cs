/*
 * Changes, writes and hands out the open document. Each command first gathers paths or answers
 * through the pickers and dialogs, then calls a public method that does the work, so that work can
 * also be run with paths supplied directly. Edits to the open model go through EditDocument, which
 * refreshes the display and sets the status only on success, and the working methods report
 * failures in StatusMessage rather than throwing. Export, print and sharing work from
 * SaveTemporaryCopy, a file with all edits written into a fresh temporary folder, and do not
 * replace the open document.
 */
using System.Diagnostics;
using CommunityToolkit.Mvvm.Input;
using IxmeTo.Services;
using IxmeTo.Views;

namespace IxmeTo.ViewModels;

/// <summary>
/// Page edits, save, split, protect, export, print, digital signature and sharing. Each command
/// asks for its paths, then calls a public method that takes them.
/// </summary>
public sealed partial class MainWindowViewModel
{
    [RelayCommand(CanExecute = nameof(HasDocument))]
    public void RotatePage() => EditDocument(() => _documentService.RotatePage(Document!, CurrentPageIndex), "Sayfa döndürüldü");

    [RelayCommand(CanExecute = nameof(CanDeletePage))]
    public void DeletePage() => EditDocument(() => _documentService.DeletePage(Document!, CurrentPageIndex), "Sayfa silindi");

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task AppendPages()
    {
        // Images are accepted as well as PDFs; AppendFilesAsync turns them all into pages.
        var paths = await PickFilesAsync(Strings.AddPageTooltip, true, "*.pdf", "*.jpg", "*.jpeg", "*.png");
        if (paths.Count > 0) await AppendFilesAsync(paths);
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task Merge()
    {
        // Only PDFs here; otherwise the same path as AppendPages.
        var paths = await PickFilesAsync(Strings.MergeTooltip, true, "*.pdf");
        if (paths.Count > 0) await AppendFilesAsync(paths);
    }

    /// <summary>Appends the files' pages in the given order, made by NewPdfCreationService.</summary>
    public async Task AppendFilesAsync(IReadOnlyList<string> paths)
    {
        // Each call gets its own temp file name.
        string temp = Path.Combine(Path.GetTempPath(), $"ixmeto_append_{Guid.NewGuid():N}.pdf");
        try
        {
            // The picked files are combined into one temporary PDF on a background task, then
            // appended on the calling thread. EditDocument catches its own failures, so the catch
            // below sees failures of the creation step.
            await Task.Run(() => _creationService.Create(paths, temp, new NewPdfCreationOptions(), null, CancellationToken.None));
            EditDocument(() => _documentService.AppendPages(Document!, temp), $"{paths.Count} dosyanın sayfaları eklendi");
        }
        catch (Exception ex)
        {
            StatusMessage = "Sayfalar eklenemedi: " + ex.Message;
        }
        finally
        {
            // Removed on success and failure alike; File.Delete does nothing when the file was
            // never created.
            File.Delete(temp);
        }
    }

    /// <summary>
    /// The status changes only after the edit and the refresh both succeeded; if the edit throws,
    /// RefreshDocument is skipped and the display stays as it was.
    /// </summary>
    private void EditDocument(Action edit, string done)
    {
        try
        {
            edit();
            RefreshDocument();
            StatusMessage = done;
        }
        catch (Exception ex)
        {
            StatusMessage = "İşlem başarısız: " + ex.Message;
        }
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void Save() => SaveDocumentAs(Document!.FilePath);

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task SaveAs()
    {
        var path = await PickSaveAsync(Strings.MenuSaveAs, DocumentName + ".pdf");
        if (path != null) SaveDocumentAs(path);
    }

    /// <summary>
    /// Writes the document with its placements and annotations, then reloads it from the file.
    /// </summary>
    public void SaveDocumentAs(string path)
    {
        try
        {
            // The copy is written first and the document is reopened from it only afterwards, so a
            // failed write leaves the open model in place.
            _documentService.SaveCopy(Document!, path);
            // The page is remembered and clamped to the reopened page count: index 7 in a 5-page
            // file becomes 4.
            int page = CurrentPageIndex;
            ShowDocument(_documentService.Open(path));
            CurrentPageIndex = Math.Min(page, PageCount - 1);
            StatusMessage = $"Kaydedildi: {Path.GetFileName(path)}";
        }
        catch (Exception ex)
        {
            StatusMessage = "Kaydedilemedi: " + ex.Message;
        }
    }

    /// <summary>A copy with every edit written, in a temporary folder under the document's name.</summary>
    private string SaveTemporaryCopy()
    {
        // A new GUID folder per call lets the copy keep the document's own name, e.g.
        // "report.pdf", without meeting earlier copies; the folder is not removed here.
        string folder = Path.Combine(Path.GetTempPath(), "IxmeTo", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, DocumentName + ".pdf");
        _documentService.SaveCopy(Document!, path);
        return path;
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task Split()
    {
        var folder = await PickFolderAsync(Strings.SplitPages);
        if (folder != null) SplitDocument(folder);
    }

    public void SplitDocument(string folder)
    {
        try
        {
            // The status reports how many paths Split returned.
            StatusMessage = $"{_documentService.Split(Document!, folder).Count} dosya oluşturuldu: {folder}";
        }
        catch (Exception ex)
        {
            StatusMessage = "Bölünemedi: " + ex.Message;
        }
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task Protect()
    {
        // One masked field; null means the dialog was cancelled and nothing happens.
        var answers = await InputDialog.ShowAsync(Owner!, Strings.SetPassword, (Strings.SetPassword, "", true));
        if (answers == null) return;
        // An empty password stops before the save picker opens.
        if (answers[0].Length == 0)
        {
            StatusMessage = "Şifre boş, belge korunmadı";
            return;
        }
        var path = await PickSaveAsync(Strings.MenuProtect, DocumentName + "_sifreli.pdf");
        if (path != null) ProtectDocument(path, answers[0]);
    }

    public void ProtectDocument(string path, string password)
    {
        try
        {
            // Document is not replaced; the protected output goes to path.
            _documentService.Protect(Document!, path, password);
            StatusMessage = $"Şifreli PDF kaydedildi: {Path.GetFileName(path)}";
        }
        catch (Exception ex)
        {
            StatusMessage = "Şifrelenemedi: " + ex.Message;
        }
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task Export()
    {
        var folder = await PickFolderAsync("PNG olarak dışa aktar");
        if (folder != null) await ExportPagesAsync(folder);
    }

    /// <summary>Every page, edits included, rendered at 144 dpi to "name_n.png".</summary>
    public async Task ExportPagesAsync(string folder)
    {
        try
        {
            // The export renders a saved copy so edits shown in the view are in the images; the
            // name is taken before the background task starts.
            string name = DocumentName, copy = SaveTemporaryCopy();
            var content = await File.ReadAllBytesAsync(copy);
            int count = await Task.Run(() =>
            {
                // PageCount is read inside the background loop; files are numbered from 1, so the
                // third page of "report" becomes report_3.png.
                for (int i = 0; i < PageCount; i++)
                    PDFtoImage.Conversion.SavePng(Path.Combine(folder, $"{name}_{i + 1}.png"), content, i, options: new PDFtoImage.RenderOptions(Dpi: 144, WithAnnotations: true, BackgroundColor: SkiaSharp.SKColors.White));
                return PageCount;
            });
            StatusMessage = $"{count} sayfa PNG olarak kaydedildi: {folder}";
        }
        catch (Exception ex)
        {
            StatusMessage = "Dışa aktarılamadı: " + ex.Message;
        }
    }

    /// <summary>A saved copy is handed to the system's lp command.</summary>
    [RelayCommand(CanExecute = nameof(HasDocument))]
    public async Task Print()
    {
        try
        {
            // Both streams are redirected so lp's own message can reach the status; ArgumentList
            // passes the copy's path as one argument, so spaces in it need no quoting.
            var info = new ProcessStartInfo("lp") { RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(SaveTemporaryCopy());
            // A missing lp command makes Process.Start throw, which ends in the catch below.
            using var process = Process.Start(info)!;
            string output = await process.StandardOutput.ReadToEndAsync();
            string error = await process.StandardError.ReadToEndAsync();
            await process.WaitForExitAsync();
            // Exit code 0 shows lp's output; any other code shows its error text.
            StatusMessage = process.ExitCode == 0 ? "Yazdırıldı: " + output.Trim() : "Yazdırılamadı: " + error.Trim();
        }
        catch (Exception ex)
        {
            StatusMessage = "Yazdırılamadı: " + ex.Message;
        }
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task DigitalSign()
    {
        // The certificate is checked right after the password is entered, so a wrong password or
        // an expired certificate ends the command before the save picker.
        var p12 = await PickOpenAsync(Strings.DigitalSignTooltip, "*.p12", "*.pfx");
        if (p12 == null) return;
        // answers[0] is the password, [1] the reason and [2] the location; only the password field
        // is masked.
        var answers = await InputDialog.ShowAsync(Owner!, Strings.DigitalSign, ("Şifre", "", true), ("Sebep", "", false), ("Yer", "", false));
        if (answers == null) return;
        var info = LoadCertificate(p12, answers[0]);
        if (info == null) return;
        var output = await PickSaveAsync(Strings.DigitalSign, DocumentName + "_imzali.pdf");
        if (output != null) SignDocument(output, p12, answers[0], answers[1], answers[2]);
    }

    /// <summary>Shows the certificate; an unreadable or expired one gives null.</summary>
    private CertificateInfo? LoadCertificate(string p12Path, string password)
    {
        try
        {
            var info = _signatureService.LoadCertificateInfo(p12Path, password);
            // The signer details are shown first; an expired certificate then overwrites them with
            // the expiry message.
            StatusMessage = $"{info.SignerName} ({info.Issuer}), son geçerlilik {info.NotAfter:dd.MM.yyyy}";
            if (!info.IsExpired) return info;
            StatusMessage = $"Sertifikanın süresi dolmuş ({info.NotAfter:dd.MM.yyyy}), imzalanmadı";
        }
        catch (Exception ex)
        {
            StatusMessage = "Sertifika okunamadı: " + ex.Message;
        }
        return null;
    }

    /// <summary>Signs the document into outputPath and opens the signed file.</summary>
    public bool SignDocument(string outputPath, string p12Path, string password, string reason, string location)
    {
        // Checked again here, so direct callers get the same expiry check as the command.
        var info = LoadCertificate(p12Path, password);
        if (info == null) return false;
        try
        {
            _signatureService.Sign(Document!, outputPath, p12Path, password, info.SignerName, reason, location);
            // OpenFile shows the signed file and sets its own status, which the next line
            // overwrites.
            OpenFile(outputPath);
            StatusMessage = $"İmzalandı: {info.SignerName} ({info.Issuer}), son geçerlilik {info.NotAfter:dd.MM.yyyy}";
            return true;
        }
        catch (Exception ex)
        {
            StatusMessage = "İmzalanamadı: " + ex.Message;
            return false;
        }
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private Task Share() => ShareFileAsync(SaveTemporaryCopy);

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private Task SendToMobile() => ShareFileAsync(SaveTemporaryCopy);

    private async Task ShareFileAsync(Func<string> makeFile)
    {
        try
        {
            // The file is made before the dialog opens modally over Owner.
            await new ShareDialog(makeFile()).ShowDialog(Owner!);
        }
        catch (Exception ex)
        {
            StatusMessage = "Paylaşılamadı: " + ex.Message;
        }
    }
}
