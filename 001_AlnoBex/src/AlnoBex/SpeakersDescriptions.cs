using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace AlnoBex
{
    /// <summary>
    /// The speakers of the project's voiced entries, read from the packages' .locspk files.
    /// </summary>
    public class SpeakersDescriptions
    {
        /// <summary>
        /// Speaker name to description, over every file read so far.
        /// </summary>
        public Dictionary<string, string> Descriptions { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Reads a .locspk file, a JSON object whose properties are speaker names and their
        /// descriptions: { "Pilot": "Captain, calm voice", ... }. Its speakers are added to those
        /// already read; a speaker read again takes the later description. A missing or unreadable
        /// file changes nothing.
        /// </summary>
        public void LoadFromFile(string filePath)
        {
            JObject speakers;
            try
            {
                speakers = JObject.Parse(File.ReadAllText(filePath));
            }
            catch (Exception)
            {
                return;
            }

            foreach (JProperty speaker in speakers.Properties())
            {
                Descriptions[speaker.Name] = speaker.Value.ToString();
            }
        }
    }
}
