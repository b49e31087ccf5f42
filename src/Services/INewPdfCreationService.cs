/*
 * Merges a list of files into one PDF, with progress reporting and cancellation.
 */
namespace IxmeTo.Services;

public interface INewPdfCreationService
{
    void Create(IReadOnlyList<string> paths, string outputPath, NewPdfCreationOptions options,
                IProgress<(int Percent, string Message)>? progress, CancellationToken token);
}
