using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Shared
{
    public class LightTelemetryClient
    {
        private const string TELEMETRY_EVENT_BUCKET_PATH = @"C:\Tools\StudioDaemonTelemetryBucket";
            
        /// <summary>
        /// Keeps only Message and StackTrace; the exception type and any inner exceptions are not
        /// copied.
        /// </summary>
        public static Dictionary<string, object> ExceptionToEventData(Exception e)
        {
            Dictionary<string, object> eventData = new Dictionary<string, object>();
            eventData["Message"] = e.Message;
            eventData["StackTrace"] = e.StackTrace;
            return eventData;
        }

        /// <summary>
        /// An event name paired with its data; both default to empty rather than null.
        /// </summary>
        class TelemetryEvent
        {
            public string Name { get; set; } = string.Empty;
            public Dictionary<string, object> Data { get; set; } = new Dictionary<string, object>();
        }
    }
}
