namespace IxmeTo.Services;

/// <summary>
/// Options for PDF creation.
/// </summary>
public sealed record NewPdfCreationOptions(
    bool AutoFitExcelColumns = true,
    bool FitExcelToPageWidth = true,
    bool AutoOrientExcelPages = true);
