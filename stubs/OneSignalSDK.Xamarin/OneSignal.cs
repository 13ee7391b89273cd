// Stand-in for OneSignal's Xamarin SDK and the push server behind it: it keeps this device's tags
// for real, and the host opens notifications. Every task completes at once.
using System.Collections.Generic;
using System.Threading.Tasks;
using OneSignalSDK.Xamarin.Core;
using OneSignalSDKInternal;

namespace OneSignalSDK.Xamarin
{
    public class OneSignal
    {
        public static OneSignal Default { get; } = new OneSignal();

        /// <summary>Host side: the tags that the server holds for this device.</summary>
        public Dictionary<string, object> Tags { get; } = new Dictionary<string, object>();
        public string AppId { get; private set; }
        public bool Prompted { get; private set; }
        public LogLevel LogLevel { get; set; }

        public event NotificationActionDelegate NotificationOpened;

        public void Initialize(string appId) => AppId = appId;

        public void PromptForPushNotificationsWithUserResponse() => Prompted = true;

        public Task<Dictionary<string, object>> GetTags() => Task.FromResult(new Dictionary<string, object>(Tags));

        public Task SendTag(string key, string value)
        {
            Tags[key] = value;
            return Task.CompletedTask;
        }

        public Task SendTags(Dictionary<string, object> tags)
        {
            foreach (var tag in tags)
                Tags[tag.Key] = tag.Value;
            return Task.CompletedTask;
        }

        public Task DeleteTag(string key)
        {
            Tags.Remove(key);
            return Task.CompletedTask;
        }

        /// <summary>Host side: the user opens a notification that carries this launch URL.</summary>
        public void OpenNotification(string launchUrl) =>
            NotificationOpened?.Invoke(new NotificationOpenedResult { notification = new Notification { launchUrl = launchUrl } });
    }
}

namespace OneSignalSDK.Xamarin.Core
{
    public enum LogLevel { NONE, FATAL, ERROR, WARN, INFO, DEBUG, VERBOSE }

    public class NotificationOpenedResult
    {
        public Notification notification;
    }

    public class Notification
    {
        public string launchUrl;
    }
}

namespace OneSignalSDKInternal
{
    public delegate void NotificationActionDelegate(NotificationOpenedResult result);
}
