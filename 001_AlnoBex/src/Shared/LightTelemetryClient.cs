/*
 * Records telemetry events as JSON files in a fixed local folder, one file per event, with no
 * network use. ExceptionToEventData turns an exception into the data dictionary that SendEvent
 * takes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Shared
{
    public class LightTelemetryClient
    {
        private const string TELEMETRY_EVENT_BUCKET_PATH = @"C:\Tools\StudioDaemonTelemetryBucket";
            
        /// <summary>
        /// Keeps only the message and the stack trace; StackTrace is null for an exception that was
        /// never thrown.
        /// </summary>
        public static Dictionary<string, object> ExceptionToEventData(Exception e)
        {
            Dictionary<string, object> eventData = new Dictionary<string, object>();
            eventData["Message"] = e.Message;
            eventData["StackTrace"] = e.StackTrace;
            return eventData;
        }

        /// <summary>
        /// Writes the event as JSON into a file of its own in the bucket folder, creating the
        /// folder when missing. Never throws: it is called from catch blocks.
        /// </summary>
        public static void SendEvent(string name, Dictionary<string, object> data)
        {
            try
            {
                TelemetryEvent telemetryEvent = new TelemetryEvent { Name = name };
                // With null data the event keeps its empty dictionary, so Data is written as {}
                // rather than null.
                if (data != null) telemetryEvent.Data = data;

                Directory.CreateDirectory(TELEMETRY_EVENT_BUCKET_PATH);
                // A UTC timestamp to the millisecond makes names sort by time, and the 32-digit
                // GUID keeps them distinct within one millisecond.
                string fileName = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid().ToString("N") + ".json";
                File.WriteAllText(Path.Combine(TELEMETRY_EVENT_BUCKET_PATH, fileName), JsonSerializer.Serialize(telemetryEvent));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shape of the JSON written for each event: its Name and its Data.
        /// </summary>
        class TelemetryEvent
        {
            public string Name { get; set; } = string.Empty;
            public Dictionary<string, object> Data { get; set; } = new Dictionary<string, object>();
        }
    }
}
