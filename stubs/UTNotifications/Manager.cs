// Stand-in for the UTNotifications device notification service, for running the game here. It hands
// out a push token made from the device id on a later frame and keeps scheduled notifications in a list.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace UTNotifications
{
    public delegate void OnSendRegistrationIdHandler(string providerName, string registrationId);

    public sealed record ScheduledNotification(int TriggerInSeconds, string Title, string Text, int Id, IDictionary<string, string> UserData, string NotificationProfile);

    public class Manager
    {
        public const string ProviderName = "FCM";

        static readonly Manager instance = new Manager();
        readonly List<ScheduledNotification> scheduled = new List<ScheduledNotification>();

        Manager()
        {
            Scheduled = scheduled.AsReadOnly();
            // The plug-in lives in the app's process: a new start of the app drops its listeners.
            Engine.Resetting += () => OnSendRegistrationId = null;
        }

        public static Manager Instance { get { return instance; } }

        public event OnSendRegistrationIdHandler OnSendRegistrationId;

        public ReadOnlyCollection<ScheduledNotification> Scheduled { get; private set; }

        // The same device (data folder) always gets the same token.
        public static string DeviceToken()
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier ?? ""));
            return System.Convert.ToHexStringLower(hash);
        }

        public bool Initialize(bool willHandleReceivedNotifications, int startId, bool incrementalId)
        {
            Debug.Log("[UTNotifications] Initialize handle=" + willHandleReceivedNotifications + " startId=" + startId + " incremental=" + incrementalId);
            Engine.Later(() =>
            {
                OnSendRegistrationIdHandler handler = OnSendRegistrationId;
                if (handler != null)
                {
                    handler(ProviderName, DeviceToken());
                }
            });
            return true;
        }

        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData, string notificationProfile)
        {
            ScheduledNotification notification = new ScheduledNotification(triggerInSeconds, title, text, id, userData, notificationProfile);
            scheduled.Add(notification);
            Debug.Log("[UTNotifications] ScheduleNotification " + notification);
        }
    }
}
