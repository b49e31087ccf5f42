/*
 * Reads a PKCS#12 certificate's details and signs a document into an output file.
 */
using IxmeTo.Models;

namespace IxmeTo.Services;

public interface IDigitalSignatureService
{
    CertificateInfo LoadCertificateInfo(string p12Path, string password);

    void Sign(PdfDocumentModel document, string outputPath, string p12Path, string password,
              string signerDisplayName, string reason, string location);
}
