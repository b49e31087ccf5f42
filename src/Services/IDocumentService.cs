/*
 * Opens a PDF into a model, edits that model's pages, and writes saved, split or
 * password-protected copies from it.
 */
using IxmeTo.Models;

namespace IxmeTo.Services;

public interface IDocumentService
{
    PdfDocumentModel Open(string path);
    void SaveCopy(PdfDocumentModel document, string outputPath);
    void RotatePage(PdfDocumentModel document, int pageIndex);
    void DeletePage(PdfDocumentModel document, int pageIndex);
    void AppendPages(PdfDocumentModel document, string pdfPath);
    IReadOnlyList<string> Split(PdfDocumentModel document, string folder);
    void Protect(PdfDocumentModel document, string outputPath, string password);
}
