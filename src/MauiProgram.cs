/*
 * Builds the MAUI app with Shiny, two font aliases and Firebase push. Incoming pushes are routed
 * to PushDelegate.
 */
using Microsoft.Extensions.Logging;
using Shiny;

namespace LocationConfirm;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseShiny()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            });

        builder.Services.AddPushFirebaseMessaging<PushDelegate>();
        return builder.Build();
    }
}
