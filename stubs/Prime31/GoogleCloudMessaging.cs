// Stand-in for Prime31's Google Cloud Messaging plug-in (Prime31): no push service is here, so
// registering fails (registrationFailedEvent) and no push id is ever given.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public static class GoogleCloudMessagingManager
	{
		public static event Action<Dictionary<string, object>> notificationReceivedEvent;
		public static event Action<string> registrationSucceededEvent;
		public static event Action<string> registrationFailedEvent;

		internal static void RegistrationFailed(string error)
		{
			if (registrationFailedEvent != null) registrationFailedEvent(error);
		}
	}

	public static class GoogleCloudMessaging
	{
		public static void register(string gcmSenderId) { GoogleCloudMessagingManager.RegistrationFailed("SERVICE_NOT_AVAILABLE"); }
		public static void unRegister() { }
		public static void checkForNotifications() { }
		public static void cancelAll() { }
	}
}
