using System;
using Avalonia;
using ObsaTra.Model.Export;

namespace ObsaTra.Desktop
{
    sealed class Program
    {
        // Initialization code. Don't use any Avalonia, third-party APIs or any
        // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
        // yet and stuff might break.
        [STAThread]
        public static void Main(string[] args)
        {
            // Schriftauflösung für die PDF-Erstellung registrieren
            TaltanorFontResolver.Register();
            // This blocks until the desktop lifetime ends. The exit code passed to Shutdown is
            // returned by this call but is not handed on by Main.
            BuildAvaloniaApp()
                .StartWithClassicDesktopLifetime(args);
        }

        // Avalonia configuration, don't remove
        public static AppBuilder BuildAvaloniaApp()
        {
            // Vorschau (Designer/Kompilierung) ganz am Anfang zurückhalten.
            Vorschau.Abschirmen();
            // This is also the entry point the designer uses, which is why shielding the preview
            // happens here as well as in Initialize.
            return AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .WithInterFont()
                .LogToTrace();
        }
    }
}
