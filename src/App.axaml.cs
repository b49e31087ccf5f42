/*
 * Starts the Avalonia application. Once the framework is ready, it registers the Liberation font
 * resolver for PDFsharp, then gives a desktop lifetime a main window bound to a new
 * MainWindowViewModel.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using IxmeTo.Services;
using IxmeTo.ViewModels;
using IxmeTo.Views;

namespace IxmeTo;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        LiberationFontResolver.Register();
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            desktop.MainWindow = new MainWindow { DataContext = new MainWindowViewModel() };
        base.OnFrameworkInitializationCompleted();
    }
}
