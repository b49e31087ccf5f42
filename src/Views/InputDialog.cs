/*
 * Builds a fixed-width modal window with a label and a text box for each field, in the given
 * order, plus Cancel and OK buttons at the bottom right. OK closes with every box's text, using an
 * empty string for an empty box, and Cancel closes with null. ShowAsync wraps construction and
 * ShowDialog so callers can await that result.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

namespace IxmeTo.Views;

/// <summary>
/// Asks for one or more lines of text. OK returns them in field order, Cancel returns null.
/// </summary>
public sealed class InputDialog : Window
{
    public InputDialog(string title, params (string Label, string Watermark, bool Password)[] fields)
    {
        Title = title;
        Width = 380;
        SizeToContent = SizeToContent.Height;
        CanResize = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // Password fields mask input with a bullet. Other fields get the default char, which
        // leaves the text visible.
        var boxes = fields.Select(f => new TextBox { Watermark = f.Watermark, PasswordChar = f.Password ? '●' : default }).ToArray();
        var panel = new StackPanel { Margin = new Thickness(16), Spacing = 8 };
        for (int i = 0; i < fields.Length; i++)
        {
            panel.Children.Add(new TextBlock { Text = fields[i].Label });
            panel.Children.Add(boxes[i]);
        }
        // IsDefault lets Enter press OK, and IsCancel lets Escape press Cancel.
        var ok = new Button { Content = "Tamam", IsDefault = true, Classes = { "primary" } };
        ok.Click += (_, _) => Close(boxes.Select(box => box.Text ?? string.Empty).ToArray());
        var cancel = new Button { Content = "İptal", IsCancel = true };
        cancel.Click += (_, _) => Close(null);
        panel.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 8, Children = { cancel, ok } });
        Content = panel;
        // With no fields there is no box, so nothing is focused.
        Opened += (_, _) => boxes.FirstOrDefault()?.Focus();
    }

    public static Task<string[]?> ShowAsync(Window owner, string title, params (string Label, string Watermark, bool Password)[] fields) =>
        new InputDialog(title, fields).ShowDialog<string[]?>(owner);
}
