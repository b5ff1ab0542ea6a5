// Stand-in for Prime31's Etcetera plug-in for Android (Prime31): local notifications are kept in
// a list (scheduledNotifications) and cancelled from it; dialogs (review prompt, e-mail composer)
// answer as if the player cancelled them.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public class AndroidNotificationConfiguration
	{
		public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
		{
			this.secondsFromNow = secondsFromNow;
			this.title = title;
			this.subtitle = subtitle;
			this.tickerText = tickerText;
		}

		public long secondsFromNow;
		public string title;
		public string subtitle;
		public string tickerText;
		public int cancelsNotificationId = -1;
		public string smallIcon;
		public int color;
		/// <summary>The id scheduleNotification gave it.</summary>
		public int id;
	}

	public static class EtceteraAndroidManager
	{
		public static event Action<string> notificationReceivedEvent;
	}

	public static class EtceteraAndroid
	{
		public static readonly List<AndroidNotificationConfiguration> scheduledNotifications = new List<AndroidNotificationConfiguration>();
		static int nextId = 1;

		/// <summary>Keeps the notification; one given cancelsNotificationId takes that id and replaces
		/// a pending one with it.</summary>
		public static int scheduleNotification(AndroidNotificationConfiguration notification)
		{
			notification.id = notification.cancelsNotificationId >= 0 ? notification.cancelsNotificationId : nextId++;
			cancelNotification(notification.id);
			scheduledNotifications.Add(notification);
			return notification.id;
		}

		public static void cancelNotification(int notificationId)
		{
			scheduledNotifications.RemoveAll(n => n.id == notificationId);
		}

		public static void cancelAllNotifications() { scheduledNotifications.Clear(); }

		public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message) { }
		public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML) { }
	}
}
