// Stand-in for the Shiny library (not served here): the members that the app calls. Shiny's host keeps the app's
// services; Firebase's delivery of a push message is the phone's "push" command, handed to the app's IPushDelegate.
using Shiny.Hosting;
using Shiny.Push;

namespace Shiny
{
    public static class ShinyExtensions
    {
        public static MauiAppBuilder UseShiny(this MauiAppBuilder builder)
        {
            builder.Services.AddSingleton<IMauiInitializeService, Host>();
            return builder;
        }

        public static IServiceCollection AddPushFirebaseMessaging<TDelegate>(this IServiceCollection services) where TDelegate : class, IPushDelegate =>
            services.AddSingleton<IPushDelegate, TDelegate>();
    }
}

namespace Shiny.Hosting
{
    // Keeps the app's services once the MauiApp is built.
    public class Host : IMauiInitializeService
    {
        public static IServiceProvider Services { get; private set; } = null!;

        public void Initialize(IServiceProvider services) => Services = services;
    }
}

namespace Shiny.Push
{
    public interface IPushDelegate
    {
        Task OnReceived(PushNotification notification);
    }

    public record Notification(string? Title, string? Message);

    public record PushNotification(Notification Notification);

    // Firebase delivering a message to the phone: it is handed to the app's delegate on the main thread.
    public static class FirebaseDelivery
    {
        public static void Deliver(string title, string message)
        {
            IPushDelegate pushDelegate = Host.Services.GetRequiredService<IPushDelegate>();
            MainThread.BeginInvokeOnMainThread(() => pushDelegate.OnReceived(new PushNotification(new Notification(title, message))));
        }
    }
}
