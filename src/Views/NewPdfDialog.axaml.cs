/*
 * A modal window that gathers source files (PDF, images, Word, Excel) through a file picker or
 * drag-and-drop, lets the user reorder or remove them, then passes the ordered paths and three
 * checkbox options to a creation service on a background task. Items is the list the view binds
 * to, and every change to it or to the selection ends in UpdateUiState, which recomputes which
 * buttons are enabled. While a creation runs, SetBusy locks input and the cancel button signals
 * _cancellationTokenSource instead of closing. On success the dialog closes with the output path;
 * the idle cancel button closes it with null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using IxmeTo.Models;
using IxmeTo.Services;

namespace IxmeTo.Views;

public partial class NewPdfDialog : Window
{
    /// <summary>
    /// Matched against Path.GetExtension case-insensitively, so ".PDF" is accepted; the same list
    /// also becomes the "*.ext" patterns of the combined picker filter.
    /// </summary>
    private static readonly string[] SupportedExtensions =
    [
        ".pdf", ".jpg", ".jpeg", ".png", ".bmp", ".tif", ".tiff",
        ".doc", ".docx", ".rtf", ".xls", ".xlsx", ".xlsm"
    ];

    private readonly INewPdfCreationService _creationService = new NewPdfCreationService();
    /// <summary>
    /// Non-null only from just before a creation starts until its finally block; OnCancelClick
    /// cancels through it.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    private bool _isBusy;

    public ObservableCollection<NewPdfSourceItem> Items { get; } = new();

    public NewPdfDialog()
    {
        InitializeComponent();
        // XAML bindings resolve against the dialog itself, which is how the list control reaches
        // Items.
        DataContext = this;

        AddHandler(DragDrop.DragOverEvent, OnDragOver);
        AddHandler(DragDrop.DropEvent, OnDrop);
        // Sets the starting state: "0 dosya", the empty-state panel visible, and every action
        // button disabled.
        UpdateUiState();
    }

    public static Task<string?> ShowAsync(Window owner)
    {
        var dialog = new NewPdfDialog();
        return dialog.ShowDialog<string?>(owner);
    }

    private async void OnAddFilesClick(object? sender, RoutedEventArgs e)
    {
        if (_isBusy) return;

        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "PDF'e eklenecek dosyalar",
            AllowMultiple = true,
            FileTypeFilter =
            [
                new FilePickerFileType("Desteklenen Belgeler")
                {
                    Patterns = SupportedExtensions.Select(extension => "*" + extension).ToArray()
                },
                new FilePickerFileType("PDF") { Patterns = ["*.pdf"] },
                new FilePickerFileType("Görseller") { Patterns = ["*.jpg", "*.jpeg", "*.png", "*.bmp", "*.tif", "*.tiff"] },
                new FilePickerFileType("Word") { Patterns = ["*.doc", "*.docx", "*.rtf"] },
                new FilePickerFileType("Excel") { Patterns = ["*.xls", "*.xlsx", "*.xlsm"] }
            ]
        });

        // A dismissed picker yields no files, so AddFiles only hides the error and refreshes
        // state.
        AddFiles(files.Select(file => file.Path.LocalPath));
    }

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        // Offers a copy drop only when idle and the drag carries files; otherwise the drop is
        // refused.
        e.DragEffects = !_isBusy && e.Data.Contains(DataFormats.Files)
            ? DragDropEffects.Copy
            : DragDropEffects.None;
    }

    private void OnDrop(object? sender, DragEventArgs e)
    {
        if (_isBusy) return;
        // GetFiles returns null when the drag holds no files; the empty fallback still lets
        // AddFiles refresh the UI.
        AddFiles(e.Data.GetFiles()?.Select(file => file.Path.LocalPath) ?? []);
    }

    /// <summary>
    /// Paths that are not existing files, such as folders, are dropped silently. Unsupported files
    /// are named together in one error. Duplicates are not checked, so the same file can appear
    /// twice.
    /// </summary>
    private void AddFiles(IEnumerable<string> paths)
    {
        var skipped = new List<string>();
        foreach (var path in paths)
        {
            if (!File.Exists(path)) continue;

            if (!SupportedExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase))
            {
                skipped.Add(Path.GetFileName(path));
                continue;
            }

            Items.Add(new NewPdfSourceItem(path));
        }

        if (skipped.Count > 0)
            ShowError("Desteklenmeyen dosyalar eklenmedi: " + string.Join(", ", skipped));
        else
            HideError();

        // Selects the last item even when nothing new was added, as long as the list is not empty.
        if (Items.Count > 0)
            SourceList.SelectedIndex = Items.Count - 1;

        UpdateUiState();
    }

    private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e) => UpdateUiState();

    private void OnMoveUpClick(object? sender, RoutedEventArgs e)
    {
        var index = SourceList.SelectedIndex;
        // Index 0 is already at the top, and -1 means nothing is selected.
        if (index <= 0) return;
        Items.Move(index, index - 1);
        SourceList.SelectedIndex = index - 1;
        UpdateUiState();
    }

    private void OnMoveDownClick(object? sender, RoutedEventArgs e)
    {
        var index = SourceList.SelectedIndex;
        // With 3 items, index 2 equals Count - 1 and is already at the bottom.
        if (index < 0 || index >= Items.Count - 1) return;
        Items.Move(index, index + 1);
        SourceList.SelectedIndex = index + 1;
        UpdateUiState();
    }

    private void OnRemoveClick(object? sender, RoutedEventArgs e)
    {
        var index = SourceList.SelectedIndex;
        if (index < 0) return;
        Items.RemoveAt(index);
        // Keeps the selection at the same position or on the new last item. Removing index 2 of 3
        // selects index 1. Emptying the list gives Min(0, -1) = -1, which clears the selection.
        SourceList.SelectedIndex = Math.Min(index, Items.Count - 1);
        UpdateUiState();
    }

    private void OnClearClick(object? sender, RoutedEventArgs e)
    {
        if (_isBusy) return;
        Items.Clear();
        HideError();
        UpdateUiState();
    }

    private async void OnCreateClick(object? sender, RoutedEventArgs e)
    {
        if (_isBusy || Items.Count == 0) return;

        var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Yeni PDF'i Kaydet",
            DefaultExtension = "pdf",
            SuggestedFileName = $"Yeni Belge {DateTime.Now:yyyy-MM-dd}.pdf",
            FileTypeChoices =
            [
                new FilePickerFileType("PDF Dosyası")
                {
                    Patterns = ["*.pdf"],
                    MimeTypes = ["application/pdf"]
                }
            ]
        });

        if (file == null) return;

        var outputPath = file.Path.LocalPath;
        // Appends the extension when the platform returns a path without it.
        if (!outputPath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
            outputPath += ".pdf";

        // Created before SetBusy so that a cancel arriving during the run has a token to signal.
        _cancellationTokenSource = new CancellationTokenSource();
        SetBusy(true);
        HideError();

        // Progress<T> captures the UI synchronization context, so the callback can touch controls
        // even though the service reports from a worker thread. A percent of 0 or less shows an
        // indeterminate bar.
        var progress = new Progress<(int Percent, string Message)>(value =>
        {
            ProgressBar.IsIndeterminate = value.Percent <= 0;
            ProgressBar.Value = value.Percent;
            StatusText.Text = value.Message;
        });

        try
        {
            // Paths are copied on the UI thread in the current list order before work moves off
            // it.
            var paths = Items.Select(item => item.FilePath).ToList();
            // A checkbox counts as on unless it is explicitly false, so a null (indeterminate)
            // state enables the option.
            var options = new NewPdfCreationOptions(
                AutoFitColumnsCheck.IsChecked != false,
                FitPageWidthCheck.IsChecked != false,
                AutoOrientationCheck.IsChecked != false);
            await Task.Run(() => _creationService.Create(
                paths,
                outputPath,
                options,
                progress,
                _cancellationTokenSource.Token));

            // The path becomes ShowAsync's result. Busy state is not reset because the window is
            // closing.
            Close(outputPath);
        }
        catch (OperationCanceledException)
        {
            // Cancellation restores the idle UI and keeps the item list, so the user can retry.
            StatusText.Text = "PDF oluşturma iptal edildi.";
            SetBusy(false);
        }
        catch (Exception ex)
        {
            ShowError("PDF oluşturulamadı: " + ex.Message);
            StatusText.Text = "Dosyaları ve Office kurulumunu kontrol edip tekrar deneyin.";
            SetBusy(false);
        }
        finally
        {
            // Runs on every outcome, so the next creation always starts with a fresh token source.
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        if (_isBusy)
        {
            _cancellationTokenSource?.Cancel();
            // Prevents repeated cancels; SetBusy(false) enables the button again.
            CancelButton.IsEnabled = false;
            StatusText.Text = "İptal ediliyor...";
        }
        else
        {
            Close(null);
        }
    }

    private void OnWindowKeyDown(object? sender, KeyEventArgs e)
    {
        // Delete removes the selected item only while idle and only when a row is selected.
        if (_isBusy || e.Key != Key.Delete || SourceList.SelectedIndex < 0)
            return;

        OnRemoveClick(sender, new RoutedEventArgs());
        e.Handled = true;
    }

    private void SetBusy(bool busy)
    {
        _isBusy = busy;
        SourceList.IsEnabled = !busy;
        AutoFitColumnsCheck.IsEnabled = !busy;
        FitPageWidthCheck.IsEnabled = !busy;
        AutoOrientationCheck.IsEnabled = !busy;
        ProgressBar.IsVisible = busy;
        ProgressBar.IsIndeterminate = busy;
        // The label changes to show whether the button stops work or closes the dialog.
        CancelButton.Content = busy ? "İptal Et" : "İptal";
        CancelButton.IsEnabled = true;
        UpdateUiState();
    }

    private void UpdateUiState()
    {
        // -1 stands for no selection, and also for a missing list control.
        var selectedIndex = SourceList?.SelectedIndex ?? -1;

        if (ItemCountText != null)
            ItemCountText.Text = $"{Items.Count} dosya";

        if (EmptyState != null)
            EmptyState.IsVisible = Items.Count == 0;

        if (CreateButton != null)
            CreateButton.IsEnabled = !_isBusy && Items.Count > 0;

        if (MoveUpButton != null)
            MoveUpButton.IsEnabled = !_isBusy && selectedIndex > 0;

        // Needs a selected row that is not the last, matching the bounds check in OnMoveDownClick.
        if (MoveDownButton != null)
            MoveDownButton.IsEnabled = !_isBusy && selectedIndex >= 0 && selectedIndex < Items.Count - 1;

        if (RemoveButton != null)
            RemoveButton.IsEnabled = !_isBusy && selectedIndex >= 0;
    }

    private void ShowError(string message)
    {
        ErrorText.Text = message;
        ErrorText.IsVisible = true;
    }

    private void HideError()
    {
        ErrorText.Text = string.Empty;
        ErrorText.IsVisible = false;
    }
}
