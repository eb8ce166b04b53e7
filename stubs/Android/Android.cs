// Stand-in for the Android SDK (Mono.Android, AndroidX) and for MAUI's Android start classes, which need an Android
// workload that this machine has not got: only the members that the app's Android code calls. The phone behind them
// (launcher, main thread, storage, GPS, screen) is in Phone.cs.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer }
}

namespace Android.OS
{
    public class Bundle { }

    public enum BuildVersionCodes { O = 26, UpsideDownCake = 34 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// SdkInt is fixed at 34 in this stub, so any comparison with O holds. Android reports
            /// the device's own API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000 }
}

namespace Android.Content
{
    public class Context
    {
        public const string NotificationService = "notification";

        public string PackageName => "com.companyname.locationconfirm";

        /// <summary>
        /// Only the notification service is known in this stub, and any other name gives null.
        /// Android returns the system service for each known name.
        /// </summary>
        public object? GetSystemService(string name) => name == NotificationService ? NotificationManager.Instance : null;
    }

    [Flags]
    public enum ActivityFlags { SingleTop = 0x20000000 }

    public class Intent
    {
        /// <summary>
        /// This stub ignores the context, class and flags. Android's Intent keeps them so that it
        /// can start that activity.
        /// </summary>
        public Intent(Context packageContext, Type type) { }

        public Intent AddFlags(ActivityFlags flags) => this;
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string? Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { }

        public string[]? Categories { get; set; }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle? savedInstanceState) { }

        // What Android calls when it starts the activity.
        internal void PerformCreate() => OnCreate(null);
    }

    public enum NotificationImportance { Default = 3 }

    public class NotificationChannel
    {
        public readonly string Id, Name;

        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }
    }

    public class NotificationManager
    {
        internal static readonly NotificationManager Instance = new();
        internal readonly Dictionary<string, NotificationChannel> Channels = new();

        public void CreateNotificationChannel(NotificationChannel channel) => Channels[channel.Id] = channel;
    }

    [Flags]
    public enum PendingIntentFlags { Immutable = 0x4000000, OneShot = 0x40000000 }

    public class PendingIntent
    {
        /// <summary>
        /// GetActivity ignores all its arguments in this stub. Android builds a PendingIntent that
        /// later fires the given intent.
        /// </summary>
        public static PendingIntent? GetActivity(Context? context, int requestCode, Intent? intent, PendingIntentFlags flags) => new();
    }

    public class Notification
    {
        public string ChannelId = "";
        public string? Title, Text;
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public class Builder
        {
            readonly Notification m_notification = new();

            public Builder(Context context, string channelId) => m_notification.ChannelId = channelId;

            /// <summary>
            /// Auto-cancel, content intent and small icon are dropped in this stub. Android's
            /// builder sets them on the notification.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent? intent) => this;
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetContentTitle(string? title)
            {
                m_notification.Title = title;
                return this;
            }

            public Builder SetContentText(string? text)
            {
                m_notification.Text = text;
                return this;
            }

            public Notification Build() => m_notification;
        }
    }

    // The phone's notification shade, printed on the terminal. As on Android 8 and later, a notification whose
    // channel was never created is not shown.
    public class NotificationManagerCompat
    {
        public static NotificationManagerCompat From(Context context) => new();

        public void Notify(int id, Notification notification)
        {
            if (NotificationManager.Instance.Channels.TryGetValue(notification.ChannelId, out NotificationChannel? channel))
                Console.WriteLine($"** notification on channel {channel.Name}: {notification.Title} | {notification.Text}");
            else
                Console.WriteLine($"** notification dropped: no channel {notification.ChannelId}");
        }
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    public class ResourceConstant
    {
        public class Drawable
        {
            public const int abc_ic_ab_back_material = 0x7f080001;
        }
    }
}

namespace Microsoft.Maui
{
    public abstract class MauiApplication : IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) { }

        protected abstract MauiApp CreateMauiApp();

        public IServiceProvider Services { get; private set; } = null!;
        public IApplication Application { get; private set; } = null!;

        public virtual void OnCreate()
        {
            Services = CreateMauiApp().Services;
            IPlatformApplication.Current = this;
            Application = Services.GetRequiredService<IApplication>();
        }
    }

    public class MauiAppCompatActivity : Activity
    {
        // The window that this activity shows: what the phone's screen prints.
        internal Microsoft.Maui.Controls.Window Window = null!;

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            ApplicationModel.Platform.CurrentActivity = this;
            IPlatformApplication app = IPlatformApplication.Current!;
            Window = (Microsoft.Maui.Controls.Window)app.Application.CreateWindow(new ActivationState(new MauiContext(app.Services)));
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class Platform
    {
        public static Activity? CurrentActivity { get; internal set; }
    }
}
