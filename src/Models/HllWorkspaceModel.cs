/*
 * Holds notebook content twice, as plain text and as XAML.
 */
namespace IxmeTo.Models;

public sealed class HllWorkspaceModel
{
    public string NotebookText { get; set; } = string.Empty;
    public string NotebookXaml { get; set; } = string.Empty;
}
