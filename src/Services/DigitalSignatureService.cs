using System.IO;
using IxmeTo.Models;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;

namespace IxmeTo.Services;

/// <summary>
/// Digital signature service powered by iTextSharp + BouncyCastle.
/// Loads a PKCS#12 (.p12/.pfx) certificate and embeds a CMS signature PDF.
/// </summary>
public sealed class DigitalSignatureService : IDigitalSignatureService
{
    private readonly IDocumentService _documentService;

    public DigitalSignatureService(IDocumentService documentService)
    {
        _documentService = documentService;
    }

    /// <summary>
    /// Reads display details only, from the first private-key entry in the PKCS#12 file.
    /// </summary>
    public CertificateInfo LoadCertificateInfo(string p12Path, string password)
    {
        if (!File.Exists(p12Path))
            throw new FileNotFoundException("Sertifika bulunamadı: " + p12Path);

        var (cert, _) = LoadP12(p12Path, password);

        return new CertificateInfo
        {
            SignerName   = ExtractCommonName(cert.SubjectDN.ToString()),
            Issuer       = ExtractCommonName(cert.IssuerDN.ToString()),
            NotBefore    = cert.NotBefore,
            NotAfter     = cert.NotAfter,
            SerialNumber = cert.SerialNumber.ToString(16).ToUpperInvariant(),
        };
    }

    public void Sign(PdfDocumentModel document, string outputPath,
                     string p12Path, string password,
                     string signerDisplayName, string reason, string location)
    {
        ArgumentNullException.ThrowIfNull(document);
        if (string.IsNullOrEmpty(outputPath)) throw new ArgumentException("Çıktı yolu boş.", nameof(outputPath));

        // The current document is saved to a unique temp file, and that file is signed. The temp
        // file is deleted in the finally block. With no marks to write, its bytes are copied as
        // they are, since a rewrite would break the signatures they already hold.
        string tempSource = Path.Combine(Path.GetTempPath(),
            $"caldarix_sign_{Guid.NewGuid():N}.pdf");
        if (document.Annotations.Count == 0 && document.Placements.Count == 0)
            File.WriteAllBytes(tempSource, document.Content);
        else
            _documentService.SaveCopy(document, tempSource);

        PdfReader? reader = null;
        FileStream? fileStream = null;
        PdfStamper? stamper = null;
        try
        {
            var (cert, _) = LoadP12(p12Path, password);
            reader = new PdfReader(tempSource);
            fileStream = new FileStream(outputPath, FileMode.Create);
            // '\0' keeps the source PDF version; append mode leaves earlier signatures valid.
            stamper = PdfStamper.CreateSignature(reader, fileStream, '\0', null, true);

            var appearance = stamper.SignatureAppearance;
            appearance.Reason = reason ?? string.Empty;
            appearance.Location = location ?? string.Empty;
            appearance.SignDate = DateTime.Now;
            appearance.Acro6Layers = true;

            // The signature box is 220 × 90 pt, 36 pt from the right and bottom edges of the last
            // page. On a 595 pt wide page it spans x 339–559 and y 36–126. Each later signature's
            // box stands 10 pt above the one before it.
            int pageNum = reader.NumberOfPages;
            var pageSize = reader.GetPageSize(pageNum);
            float sigWidth = 220f;
            float sigHeight = 90f;
            float margin = 36f;
            float llx = pageSize.Right - sigWidth - margin;
            float lly = margin;
            // A document signed before already holds the field, so the next free name is taken.
            string fieldName = "CaldarixImza";
            for (int n = 2; reader.AcroFields.GetFieldItem(fieldName) != null; n++)
            {
                fieldName = "CaldarixImza" + n;
                lly += sigHeight + 10f;
            }
            appearance.SetVisibleSignature(
                new Rectangle(llx, lly, llx + sigWidth, lly + sigHeight),
                pageNum, fieldName);

            string displayName = string.IsNullOrWhiteSpace(signerDisplayName)
                ? ExtractCommonName(cert.SubjectDN.ToString())
                : signerDisplayName;
            appearance.Layer2Text =
                $"Dijital olarak imzalandi\nİmzalayan: {displayName}\n" +
                $"Tarih: {DateTime.Now:yyyy-MM-dd HH:mm}" +
                (string.IsNullOrEmpty(reason) ? "" : "\nSebep: " + reason);

            appearance.Layer2Font = new Font(BaseFont.CreateFont(
                Path.Combine(LiberationFontResolver.Folder, "LiberationSans-Regular.ttf"), BaseFont.IDENTITY_H, BaseFont.EMBEDDED));

            // Detached PKCS#7 signature with SHA-256, using the .p12's key and a one-certificate
            // chain.
            using var signer = System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadPkcs12FromFile(p12Path, password);
            MakeSignature.SignDetached(appearance, new X509Certificate2Signature(signer, DigestAlgorithms.Sha256),
                new[] { cert }, null, null, null, 0, CryptoStandard.Cms);

            // SignDetached closes the stamper, which writes the signed file. Clearing the field
            // stops the finally block from closing it a second time.
            stamper = null;
        }
        finally
        {
            // The stamper is closed before its output stream and the reader are released. It is
            // still open only after a failure, and an error from closing it does not hide that one.
            try { stamper?.Close(); }
            catch { }
            fileStream?.Dispose();
            reader?.Close();

            // A temp file that cannot be deleted does not hide the signing result or its
            // exception.
            try { File.Delete(tempSource); }
            catch { }
        }
    }

    private static (X509Certificate Cert, AsymmetricKeyParameter Key) LoadP12(string p12Path, string password)
    {
        using var fs = File.OpenRead(p12Path);
        var store = new Pkcs12StoreBuilder().Build();
        store.Load(fs, password.ToCharArray());

        string? alias = null;
        // Only the first alias holding a private key is used, and any other entries are ignored.
        foreach (string a in store.Aliases)
        {
            if (store.IsKeyEntry(a))
            {
                alias = a;
                break;
            }
        }
        if (alias == null)
            throw new InvalidOperationException("Sertifikada özel anahtar bulunamadı.");

        var keyEntry = store.GetKey(alias);
        var certEntry = store.GetCertificate(alias);
        if (keyEntry == null || certEntry == null)
            throw new InvalidOperationException("Sertifika veya anahtar okunamadi.");

        return (certEntry.Certificate, keyEntry.Key);
    }

    private static string ExtractCommonName(string? distinguishedName)
    {
        // Returns the first CN= value, or the whole name when it has no CN component.
        if (string.IsNullOrEmpty(distinguishedName)) return string.Empty;
        foreach (var part in distinguishedName.Split(','))
        {
            var trimmed = part.Trim();
            if (trimmed.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
                return trimmed[3..];
        }
        return distinguishedName;
    }
}

public sealed class CertificateInfo
{
    public string SignerName { get; init; } = string.Empty;
    public string Issuer { get; init; } = string.Empty;
    public string SerialNumber { get; init; } = string.Empty;
    public DateTime NotBefore { get; init; }
    public DateTime NotAfter { get; init; }
    /// <summary>
    /// Only the end of validity is checked, so a certificate that is not yet valid reports false.
    /// </summary>
    public bool IsExpired => DateTime.UtcNow > NotAfter;
}
