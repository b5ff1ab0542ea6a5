// Stand-in for the GameSparks SDK core (GameSparks.Core): GS, GSData, GSRequestData, GSJson,
// GSTypedResponse, GSEnumerable. The game's server is not here: the SDK is offline, GS.Available
// stays false and every request answers with an error (see GS.Answer). No network, no canned data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace GameSparks.Core
{
	public static class GS
	{
		static readonly List<string> durableQueue = new List<string>();
		static int requestId;

		public static bool Available { get; private set; }
		public static bool Authenticated { get; private set; }
		public static int DurableQueueCount { get { return durableQueue.Count; } }
		public static int RequestQueueCount { get { return 0; } }
		public static Action<bool> GameSparksAvailable;

		/// <summary>Test-only: lets a test's own call pretend the connection state; requests still answer with errors.</summary>
		public static void TestSetConnection(bool available, bool authenticated)
		{
			Available = available;
			Authenticated = authenticated;
			if (GameSparksAvailable != null) GameSparksAvailable(available);
		}

		/// <summary>Test-only: empties the durable queue, as if the kept requests had been delivered.</summary>
		public static void TestClearDurableQueue() { durableQueue.Clear(); }

		/// <summary>Offline: a durable request is kept in the durable queue; every request is answered
		/// at once with a timeout error response.</summary>
		internal static GSData Answer(GSRequestData request, bool durable)
		{
			if (durable) durableQueue.Add(request.JSON);
			var error = new GSRequestData().AddString("error", "timeout");
			return new GSRequestData().AddString("@class", "ClientError").AddObject("error", error)
				.AddString("requestId", (++requestId).ToString(CultureInfo.InvariantCulture));
		}
	}

	/// <summary>A JSON object. Nested objects are held as GSData, arrays as List&lt;object&gt;, numbers
	/// parsed from JSON as double.</summary>
	public class GSData
	{
		protected Dictionary<string, object> data;

		public GSData() { data = new Dictionary<string, object>(); }
		public GSData(IDictionary<string, object> values)
		{
			data = new Dictionary<string, object>();
			if (values != null) foreach (var kv in values) data[kv.Key] = Wrap(kv.Value);
		}

		internal static object Wrap(object v)
		{
			if (v is GSData) return v;
			if (v is IDictionary<string, object> d) return new GSData(d);
			if (v is IList l && !(v is string)) return l.Cast<object>().Select(Wrap).ToList();
			return v;
		}

		public IDictionary<string, object> BaseData { get { return data; } }
		public string JSON { get { return GSJson.To(this); } }
		public override string ToString() { return JSON; }

		object Get(string key) { object v; return key != null && data.TryGetValue(key, out v) ? v : null; }
		static bool IsNumber(object v) { return v is double || v is float || v is long || v is int || v is decimal; }

		public string GetString(string key) { return Get(key) as string; }
		public bool? GetBoolean(string key) { return Get(key) as bool?; }
		public double? GetDouble(string key) { var v = Get(key); return IsNumber(v) ? Convert.ToDouble(v) : (double?)null; }
		public long? GetNumber(string key) { var v = GetDouble(key); return v.HasValue ? (long?)Convert.ToInt64(v.Value) : null; }
		public long? GetLong(string key) { return GetNumber(key); }
		public int? GetInt(string key) { var v = GetDouble(key); return v.HasValue ? (int?)Convert.ToInt32(v.Value) : null; }
		public float? GetFloat(string key) { var v = GetDouble(key); return v.HasValue ? (float?)v.Value : null; }
		public GSData GetObject(string key) { return Get(key) as GSData; }
		public GSData GetGSData(string key) { return GetObject(key); }
		public List<object> GetObjectList(string key) { return Get(key) as List<object>; }
		public List<GSData> GetGSDataList(string key)
		{
			var list = GetObjectList(key);
			return list == null ? null : list.OfType<GSData>().ToList();
		}
	}

	public class GSRequestData : GSData
	{
		public GSRequestData() { }
		public GSRequestData(IDictionary<string, object> values) : base(values) { }

		GSRequestData Put(string key, object value) { data[key] = Wrap(value); return this; }
		public GSRequestData AddString(string key, string value) { return Put(key, value); }
		public GSRequestData AddNumber(string key, long value) { return Put(key, (double)value); }
		public GSRequestData AddNumber(string key, double value) { return Put(key, value); }
		public GSRequestData AddBoolean(string key, bool value) { return Put(key, value); }
		public GSRequestData AddObject(string key, GSData value) { return Put(key, value); }
	}

	/// <summary>JSON text to and from plain values: Dictionary&lt;string, object&gt;, List&lt;object&gt;,
	/// string, double, bool, null (GSData is written as its object).</summary>
	public static class GSJson
	{
		public static object From(string json)
		{
			if (string.IsNullOrEmpty(json)) return null;
			using (var doc = JsonDocument.Parse(json)) return Read(doc.RootElement);
		}

		static object Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Read(p.Value));
				case JsonValueKind.Array: return e.EnumerateArray().Select(Read).ToList();
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: return e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		public static string To(object value)
		{
			var sb = new StringBuilder();
			Write(sb, value);
			return sb.ToString();
		}

		static void Write(StringBuilder sb, object v)
		{
			if (v is GSData g) v = g.BaseData;
			if (v == null) sb.Append("null");
			else if (v is string s) sb.Append(JsonSerializer.Serialize(s));
			else if (v is bool b) sb.Append(b ? "true" : "false");
			else if (v is IFormattable f && !(v is Enum)) sb.Append(f.ToString(null, CultureInfo.InvariantCulture));
			else if (v is IDictionary<string, object> d)
			{
				sb.Append('{');
				bool first = true;
				foreach (var kv in d)
				{
					if (!first) sb.Append(',');
					first = false;
					sb.Append(JsonSerializer.Serialize(kv.Key)).Append(':');
					Write(sb, kv.Value);
				}
				sb.Append('}');
			}
			else if (v is IEnumerable list)
			{
				sb.Append('[');
				bool first = true;
				foreach (var item in list) { if (!first) sb.Append(','); first = false; Write(sb, item); }
				sb.Append(']');
			}
			else sb.Append(JsonSerializer.Serialize(v.ToString()));
		}
	}

	/// <summary>A response: the raw object, its "error" and "scriptData" parts.</summary>
	public class GSTypedResponse
	{
		protected GSData response;

		public GSTypedResponse(GSData data) { response = data ?? new GSData(); }

		public bool HasErrors { get { return Errors != null; } }
		public GSData Errors { get { return response.GetGSData("error"); } }
		public GSData ScriptData { get { return response.GetGSData("scriptData"); } }
		public IDictionary<string, object> JSONData { get { return response.BaseData; } }
		public string JSONString { get { return response.JSON; } }
	}

	/// <summary>A typed view of a list of objects: each element is turned into T by the creator.</summary>
	public class GSEnumerable<T> : IEnumerable<T>
	{
		readonly List<object> items;
		readonly Func<GSData, T> creator;

		public GSEnumerable(List<object> items, Func<GSData, T> creator)
		{
			this.items = items ?? new List<object>();
			this.creator = creator;
		}

		public IEnumerator<T> GetEnumerator()
		{
			foreach (var item in items) yield return creator(GSData.Wrap(item) as GSData);
		}

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
