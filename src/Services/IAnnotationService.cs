/*
 * Writes a list of annotations from one PDF file into another.
 */
using IxmeTo.Models;

namespace IxmeTo.Services;

public interface IAnnotationService
{
    void ApplyAnnotations(string sourcePath, string outputPath, IReadOnlyList<AnnotationModel> annotations);
}
