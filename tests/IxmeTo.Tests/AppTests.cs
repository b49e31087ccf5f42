/*
 * Checks that the theme and language chosen in one MainWindowViewModel carry over to instances
 * created afterwards, and that the theme is applied to the running Application.
 */
using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Styling;
using IxmeTo.ViewModels;
using Xunit;

namespace IxmeTo.Tests;

public class AppTests
{
    [AvaloniaFact]
    public void ThemeSavedByOneViewModelIsAppliedByTheNext()
    {
        new MainWindowViewModel().ToggleThemeCommand.Execute(null);
        var next = new MainWindowViewModel();
        Assert.True(next.IsDarkTheme);
        Assert.Equal(ThemeVariant.Dark, Application.Current!.RequestedThemeVariant);

        // Setting the property directly also stores the choice, since the next instance starts
        // light.
        next.IsDarkTheme = false;
        Assert.False(new MainWindowViewModel().IsDarkTheme);
        Assert.Equal(ThemeVariant.Light, Application.Current.RequestedThemeVariant);
    }

    [AvaloniaFact]
    public void LanguageSwitchRelabelsAndIsKept()
    {
        var vm = new MainWindowViewModel();
        var changed = new List<string?>();
        vm.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        vm.SetLanguageCommand.Execute("en");
        Assert.Equal("File", vm.Strings.MenuFile);
        // Switching language raises a change for Strings, so bound labels are read again.
        Assert.Contains(nameof(vm.Strings), changed);
        Assert.Equal("File", new MainWindowViewModel().Strings.MenuFile);

        vm.SetLanguageCommand.Execute("tr");
        Assert.Equal("Dosya", vm.Strings.MenuFile);
        Assert.Equal("Dosya", new MainWindowViewModel().Strings.MenuFile);
    }
}
