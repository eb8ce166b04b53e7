using System.Threading.Tasks;
using Shiny.Push;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;


namespace LocationConfirm;

public class PushDelegate : IPushDelegate
{
    public async Task OnEntry(PushNotification notification)
    {

    }
    /// <summary>
    /// Turns each received push into a local notification. This assumes the current activity is a
    /// MainActivity; with no current activity nothing is posted.
    /// </summary>
    public async Task OnReceived(PushNotification notification)
    {
        MainActivity activity = (MainActivity)Platform.CurrentActivity;
        activity?.GenerateNotification(notification.Notification.Title, notification.Notification.Message);
    }
    public async Task OnNewToken(string token)
    {

    }
    public async Task OnUnRegistered(string token)
    {

    }
}
