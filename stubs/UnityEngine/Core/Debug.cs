// Stands in for UnityEngine.Debug (log lines printed to the console through the host's log
// output; DrawLine draws nothing) and Gizmos (draws nothing;
// lineCount counts the lines it was asked to draw).
using System;

namespace UnityEngine
{
	public static class Debug
	{

		static string Text(object message) { return message == null ? "Null" : message.ToString(); }
		public static void Log(object message) { Application.Log(Text(message), null, LogType.Log); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Application.Log(Text(message), null, LogType.Warning); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Application.Log(Text(message), null, LogType.Error); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace, LogType.Exception); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }

		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static int lineCount;
		public static void DrawLine(Vector3 from, Vector3 to) { lineCount++; }
	}
}
