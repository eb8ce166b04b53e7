/*
 * Launcher activity that sets up and posts local notifications. When it is created, it registers a
 * default-importance "General" channel whose id is the package name plus ".general".
 * GenerateNotification then posts on that channel, and tapping a notification reopens this
 * activity through a one-shot pending intent. Every post uses notification id 1000, so each one
 * replaces the notification shown before it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Microsoft.Maui.ApplicationModel;

namespace LocationConfirm;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
[IntentFilter(new string[] { "SHINY_PUSH_NOTIFICATION_CLICK" }, Categories = new string[] { "android.intent.category.DEFAULT" })]
public class MainActivity : MauiAppCompatActivity
{
    // Request-code counter for pending intents. It is static, so it keeps counting across
    // recreated activity instances.
    static int nCnt = 0;
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        CreateNotificationChannelIfNeeded();
    }

    public void CreateNotificationChannelIfNeeded()
    {
        // Notification channels exist only from Android 8.0 (API 26), so older versions skip this.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
        {
            CreateNotificationChannel();
        }
    }

    private void CreateNotificationChannel()
    {
        // This id must match the one used in GenerateNotification, or posts target a channel that
        // does not exist.
        var channelId = $"{PackageName}.general";
        var notificationManager = (NotificationManager)GetSystemService(NotificationService)!;
        var channel = new NotificationChannel(channelId, "General", NotificationImportance.Default);

        notificationManager.CreateNotificationChannel(channel);
    }
    public void GenerateNotification(string? title, string? message)
    {
        // Instantiate the builder and set notification elements:

        Android.Content.Intent? intent = new Android.Content.Intent(this, typeof(MainActivity));
        intent.AddFlags(ActivityFlags.SingleTop);
        // nCnt++ gives each call its own request code (0, then 1, and so on), so a new pending
        // intent does not match and reuse an earlier one.
        Android.App.PendingIntent? pendingIntent = PendingIntent.GetActivity(this, nCnt++, intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);
        var channelId = $"{PackageName}.general";

        var builder = new AndroidX.Core.App.NotificationCompat.Builder(this, channelId)
            .SetAutoCancel(true)
            .SetContentIntent(pendingIntent)
            .SetContentTitle(title)
            .SetSmallIcon(Resource.Drawable.abc_ic_ab_back_material)
            .SetContentText(message);

        // Build the notification:
        AndroidX.Core.App.NotificationManagerCompat.From(this).Notify(1000, builder.Build());
    }
}
