/*
 * Tests for SignDocument, which writes a signed copy of the open PDF using a PKCS#12 file and its
 * password. The signature must verify with iTextSharp and use SHA256, the output must keep the
 * page's placements, and the output must become the open document. A wrong password or an expired
 * certificate returns false, reports it and writes no file.
 */
using Avalonia;
using Avalonia.Headless.XUnit;
using IxmeTo.ViewModels;
using Xunit;

namespace IxmeTo.Tests;

public class SignatureTests
{
    /// <summary>
    /// The certificate files are read from a Data folder beside the test binaries.
    /// </summary>
    private static readonly string Data = Path.Combine(AppContext.BaseDirectory, "Data");

    private static (MainWindowViewModel Vm, string Output) Open()
    {
        string folder = TestApp.TempFolder();
        var vm = new MainWindowViewModel();
        vm.OpenFile(TestApp.MakePdf(folder, ["Sozlesme"]));
        return (vm, Path.Combine(folder, "imzali.pdf"));
    }

    [AvaloniaFact]
    public void SignedPdfVerifiesAndKeepsPlacements()
    {
        var (vm, output) = Open();
        vm.AddTextPlacement(new Point(100, 300), "Onaylandi");
        // A placement is added before signing so the test can find its text in the signed output.
        vm.AddComment(new Point(50, 50), "not");

        Assert.True(vm.SignDocument(output, Path.Combine(Data, "signer.p12"), "test123", "Onay", "Ankara"));

        var reader = new iTextSharp.text.pdf.PdfReader(output);
        var fields = reader.AcroFields;
        var signature = fields.VerifySignature(fields.GetSignatureNames()[0]);
        Assert.True(signature.Verify());
        Assert.Equal("SHA256", signature.GetHashAlgorithm());
        Assert.Contains("CN=IxmeTo Test", signature.SigningCertificate.SubjectDN.ToString());
        reader.Close();
        Assert.Contains("Onaylandi", TestApp.PageTexts(output)[0]);
        Assert.Equal(output, vm.Document!.FilePath);

        // Signing the signed file again keeps the first signature valid.
        string twice = output.Replace(".pdf", "2.pdf");
        // Empty reason and location are accepted.
        Assert.True(vm.SignDocument(twice, Path.Combine(Data, "signer.p12"), "test123", "", ""));
        reader = new iTextSharp.text.pdf.PdfReader(twice);
        var names = reader.AcroFields.GetSignatureNames();
        Assert.Equal(2, names.Count);
        Assert.All(names, n => Assert.True(reader.AcroFields.VerifySignature(n).Verify()));
        // The second box stands above the first, so neither covers the other.
        Assert.True(reader.AcroFields.GetFieldPositions("CaldarixImza2")[2] > reader.AcroFields.GetFieldPositions("CaldarixImza")[4]);
        reader.Close();
    }

    [AvaloniaFact]
    public void WrongPasswordAndExpiredCertificateWriteNothing()
    {
        var (vm, output) = Open();
        Assert.False(vm.SignDocument(output, Path.Combine(Data, "signer.p12"), "yanlis", "", ""));
        Assert.Contains("okunamadı", vm.StatusMessage);
        Assert.False(vm.SignDocument(output, Path.Combine(Data, "expired.p12"), "test123", "", ""));
        Assert.Contains("süresi dolmuş", vm.StatusMessage);
        // Neither failed attempt may leave an output file.
        Assert.False(File.Exists(output));
    }
}
