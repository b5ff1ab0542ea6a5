using System;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace ISRequests
{
	/// <summary>
	/// A log event request rebuilt from the data of another one (a typed LogEventRequest_*'s JSONData,
	/// or the JSON a queued request was saved as), so requests of any event can be queued, saved and
	/// sent later. storedResponseAction is the callback to run when a queued request is finally sent.
	/// </summary>
	public class BKLogEventRequest : LogEventRequest
	{
		public Action<LogEventResponse> storedResponseAction;

		public BKLogEventRequest(IDictionary<string, object> data)
		{
			request = new GSRequestData(data);
		}
	}
}
