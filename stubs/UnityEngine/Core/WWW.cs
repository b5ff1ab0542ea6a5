// Stands in for UnityEngine.WWW: fetches what its URL names when that is a file:// URL or
// loopback http(s); any other address answers with an error, as a phone without a network would.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		Task task;
		byte[] _bytes;
		string _error;
		bool _done;

		public WWW(string url)
		{
			this.url = url;
			Uri u;
			if (!Uri.TryCreate(url, UriKind.Absolute, out u)) { Fail("Malformed URL"); return; }
			if (u.IsFile) {
				try { _bytes = File.ReadAllBytes(u.LocalPath); _done = true; }
				catch (Exception e) { Fail("Couldn't open file " + u.LocalPath + ": " + e.Message); }
			}
			else if ((u.Scheme == "http" || u.Scheme == "https") && u.IsLoopback)
				task = Task.Run(async () => {
					HttpResponseMessage r = await client.GetAsync(u);
					_bytes = await r.Content.ReadAsByteArrayAsync();
					if (!r.IsSuccessStatusCode) _error = (int)r.StatusCode + " " + r.ReasonPhrase;
				});
			else Fail("Cannot resolve destination host");
		}

		void Fail(string e) { _error = e; _done = true; }
		void Poll()
		{
			if (_done || task == null || !task.IsCompleted) return;
			if (task.Exception != null) _error = task.Exception.GetBaseException().Message;
			_done = true;
		}

		public string url { get; private set; }
		public bool isDone { get { Poll(); return _done; } }
		/// <summary>
		/// Unity's WWW reports fractional download progress; this stub gives only 0 while the
		/// request runs and 1 once isDone is true.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public string error { get { Poll(); return _done ? _error : null; } }
		public byte[] bytes { get { Poll(); return _done ? (_bytes ?? new byte[0]) : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public override bool keepWaiting { get { return !isDone; } }
	}
}
