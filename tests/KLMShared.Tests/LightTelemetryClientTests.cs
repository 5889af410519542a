/*
 * Checks that LightTelemetryClient.SendEvent writes each event as its own JSON file in a bucket
 * folder, and that it returns quietly when that folder cannot be written. The bucket path is read
 * by reflection from a private static field. Each test clears that path before and after it runs,
 * so leftover files, or a file blocking the folder, do not carry over into the other test.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using Shared;
using Xunit;

namespace KLMShared.Tests
{
    /// <summary>
    /// Both tests use the client's one bucket folder, so they stay in this class and run one
    /// after the other.
    /// </summary>
    public class LightTelemetryClientTests
    {
        /// <summary>
        /// Reads the private static TELEMETRY_EVENT_BUCKET_PATH field and makes it absolute, so the
        /// tests look where the client writes. If the field is renamed or removed, GetField returns
        /// null and the type initializer throws, which fails every test in the class.
        /// </summary>
        private static readonly string BucketPath = Path.GetFullPath((string)typeof(LightTelemetryClient)
            .GetField("TELEMETRY_EVENT_BUCKET_PATH", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));

        /// <summary>
        /// The path can be a folder after a normal send, or a plain file left by the failure test,
        /// so both cases are removed.
        /// </summary>
        private static void ClearBucket()
        {
            if (Directory.Exists(BucketPath)) Directory.Delete(BucketPath, true);
            if (File.Exists(BucketPath)) File.Delete(BucketPath);
        }

        [Fact]
        public void SendEvent_WritesOneEventFilePerCallIntoTheBucket()
        {
            ClearBucket();

            LightTelemetryClient.SendEvent("Init::Exception", new Dictionary<string, object> { ["Message"] = "boom" });
            LightTelemetryClient.SendEvent("Init::NotFound", null);

            string[] files = Directory.GetFiles(BucketPath);
            // Two calls must give exactly two files, so events are neither batched into one file
            // nor appended to an earlier one.
            Assert.Equal(2, files.Length);
            List<JsonElement> events = new List<JsonElement>();
            foreach (string file in files)
            {
                events.Add(JsonDocument.Parse(File.ReadAllText(file)).RootElement);
            }
            // GetFiles does not promise an order, so events are matched by Name instead of by
            // position.
            JsonElement withData = events.Find(e => e.GetProperty("Name").GetString() == "Init::Exception");
            JsonElement withoutData = events.Find(e => e.GetProperty("Name").GetString() == "Init::NotFound");
            Assert.Equal("boom", withData.GetProperty("Data").GetProperty("Message").GetString());
            // A null data dictionary is expected to be written as an empty JSON object, not as
            // null and not as a missing property.
            Assert.Equal(JsonValueKind.Object, withoutData.GetProperty("Data").ValueKind);
            Assert.Empty(withoutData.GetProperty("Data").EnumerateObject());
            ClearBucket();
        }

        [Fact]
        public void SendEvent_DoesNotThrowWhenTheBucketCannotBeWritten()
        {
            ClearBucket();
            // A file where the folder should be makes the folder impossible to create.
            File.WriteAllText(BucketPath, "");

            // The test passes only if this call returns without throwing, although the folder
            // cannot be created.
            LightTelemetryClient.SendEvent("Init::Exception", LightTelemetryClient.ExceptionToEventData(new IOException("disk")));

            // The blocking file must still exist, so the client did not delete it to make room for
            // its folder.
            Assert.True(File.Exists(BucketPath));
            ClearBucket();
        }
    }
}
