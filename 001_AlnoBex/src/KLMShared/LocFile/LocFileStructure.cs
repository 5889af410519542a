/*
 * Models the JSON localisation file and writes it back out. Reading goes through the Newtonsoft
 * attributes on LocalisationFileRoot, LocalisationFile, LocalisationString and
 * LocalisationLanguage. Writing is done by hand: Serialize writes the root, and each string's and
 * each language's WriteTo writes its own fields in a fixed order. The file's Version, 2 or 3,
 * decides which identifier and date fields are written. Keys of strings, tags and languages are
 * kept in NaturalSortedDictionary, so output order follows AsoboMisc.NaturalStringComparer rather
 * than insertion order.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace KLMShared.LocFile
{
    /// <summary>
    /// Newtonsoft contract resolver that keeps properties marked [Obsolete] readable but never
    /// writes them; here that covers LocalisationString.UUID and
    /// LocalisationLanguage.LastModifiedDate.
    /// </summary>
    public class KLMLocResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);

            if (property.AttributeProvider.GetAttributes(true).OfType<ObsoleteAttribute>().Any())
                property.ShouldSerialize = x => false;

            return property;
        }
    }

    public class LocalisationFileRoot
    {
        [JsonProperty("LocalisationFile")]
        public LocalisationFile LocalisationFile;

        /// <summary>
        /// Writes indented JSON by hand rather than through the resolver, so property order and the
        /// omission of empty fields are decided here and in the WriteTo methods.
        /// </summary>
        public string Serialize()
        {
            StringWriter sw = new StringWriter();
            // Disposing the JSON writer also closes the StringWriter, but a closed StringWriter
            // still returns its text, so ToString after the block gets the whole document.
            using (JsonWriter writer = new JsonTextWriter(sw)) 
            { 
                writer.Formatting = Formatting.Indented;
                // Root
                writer.WriteStartObject();

                // Localisation File
                writer.WritePropertyName("LocalisationFile");
                writer.WriteStartObject();

                // Localisation File > Version
                writer.WritePropertyName("Version");
                writer.WriteValue(LocalisationFile.Version);

                // Localisation File > UUID
                writer.WritePropertyName("UUID");
                writer.WriteValue(LocalisationFile.UUID);

                // Localisation File > Languages
                writer.WritePropertyName("Languages");
                writer.WriteStartArray();
                // Sorting happens in place on the object's own list, so its order changes as a
                // side effect; LocalisationFile and its Languages must be non-null or this throws.
                this.LocalisationFile.Languages.Sort(new AsoboMisc.NaturalStringComparer());
                foreach (var language in this.LocalisationFile.Languages)
                {
                    writer.WriteValue(language);
                }
                writer.WriteEndArray();

                // Localisation File > Strings
                writer.WritePropertyName("Strings");
                writer.WriteStartObject();
                // Strings come out in the dictionary's comparer order, each under its key, with
                // its body written by WriteTo for the file's version.
                foreach (var locString in this.LocalisationFile.Strings)
                {
                    // Localisation File > Strings > "xx"
                    writer.WritePropertyName(locString.Key);
                    writer.WriteStartObject();

                    locString.Value.WriteTo(writer, LocalisationFile.Version);

                    // End   Localisation File > Strings > "xx"
                    writer.WriteEndObject();
                }
                writer.WriteEndObject();
                // End   Localisation File > Strings

                // End   Localisation File
                writer.WriteEndObject();

                // End   Root
                writer.WriteEndObject();
            }

            return sw.ToString();
        }
    }
    /// <summary>
    /// SortedDictionary keyed by string, whose order comes from AsoboMisc.NaturalStringComparer in
    /// both constructors.
    /// </summary>
    public class NaturalSortedDictionary<T> : SortedDictionary<string,T>
    {
        /// <summary>
        /// Marks the parameterless constructor for Newtonsoft, so dictionaries read from JSON also
        /// keep the natural comparer.
        /// </summary>
        [JsonConstructor]
        public NaturalSortedDictionary() : base(new AsoboMisc.NaturalStringComparer())
        {
            
        }
        /// <summary>
        /// Copies other into the natural order; keys that compare equal under the comparer make
        /// SortedDictionary throw ArgumentException.
        /// </summary>
        public NaturalSortedDictionary(IDictionary<string, T> other) : base(other, new AsoboMisc.NaturalStringComparer())
        {

        }
    }
    public static class Utils
    {
        /// <summary>
        /// Re-keys strings from the version 2 layout to version 3: each value's old key moves into
        /// its Name, and its UUID becomes the new key. The same objects are reused, so the input's
        /// values change too. A later string with the same UUID overwrites the earlier one, and a
        /// null UUID throws. Example: key "MENU_TITLE" with UUID "U1" becomes key "U1" with Name
        /// "MENU_TITLE".
        /// </summary>
        public static NaturalSortedDictionary<LocalisationString> ConvertStringsV2ToV3(NaturalSortedDictionary<LocalisationString> input)
        {
            NaturalSortedDictionary<LocalisationString> ret = new NaturalSortedDictionary<LocalisationString>();
            foreach(var kp in input)
            {
                LocalisationString locString = kp.Value;     
                locString.Name = kp.Key;
                ret[locString.UUID.ToString()] = locString;
            }
            return ret;
        }
    }
    public class JsonUtils
    {
        public static string Serialize(LocalisationFileRoot root)
        {
            // A null root gives null instead of throwing.
            if (root is null) return null;
            return root.Serialize();
        }
    }

    public class LocalisationFile
    {
        [JsonProperty("Version")]
        public int Version { get; set; }

        /// <summary>
        /// JsonPropertyOrder belongs to System.Text.Json and has no effect on Newtonsoft reading or
        /// on the hand-written Serialize.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyOrder(10)]
        [JsonProperty("UUID")]
        public string UUID { get; set; }

        [System.Text.Json.Serialization.JsonPropertyOrder(30)]
        [JsonProperty("Languages")]
        public List<string> Languages { get; set; }

        [System.Text.Json.Serialization.JsonPropertyOrder(40)]
        [JsonProperty("Strings")]
        public NaturalSortedDictionary<LocalisationString> Strings { get; set; }
         
    }

    public class LocalisationString
    {
        [JsonProperty("UUID")] [Obsolete]
        public string UUID { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [DefaultValue("")]
        [JsonProperty("Speaker")]
        public string Speaker { get; set; }

        [DefaultValue("")]
        [JsonProperty("Comment")]
        public string Comment { get; set; }

        /// <summary>
        /// After adding a new Loc ID, you must set this to string.Empty.
        /// </summary>
        [DefaultValue("0")]
        [JsonProperty("TextVersion")]
        public string TextVersion { get; set; }

        [JsonProperty("LastModifiedBy")]
        public string LastModifiedBy { get; set; }

        [JsonProperty("LastModifiedDate")]
        public string LastModifiedDate { get; set; }

        [JsonProperty("LocalizationStatus")]
        public string LocalizationStatus { get; set; }

        [JsonProperty("Tags")]
        public NaturalSortedDictionary<string> Tags { get; set; }

        [JsonProperty("Languages")]
        public NaturalSortedDictionary<LocalisationLanguage> Languages { get; set; }

        /// <summary>
        /// Writes the body of one string object; the caller writes its key and braces. Version 3
        /// writes Name and version 2 writes UUID, so any other version writes neither.
        /// </summary>
        public void WriteTo(JsonWriter writer, int version)
        {
            if (version == 3)
            {
                writer.WritePropertyName("Name");
                writer.WriteValue(Name);
            }

            if (version == 2)
            {
                writer.WritePropertyName("UUID");
                writer.WriteValue(UUID);
            }

            if (!string.IsNullOrEmpty(Comment))
            {
                writer.WritePropertyName("Comment");
                writer.WriteValue(Comment);
            }

            if (!string.IsNullOrEmpty(Speaker))
            {
                writer.WritePropertyName("Speaker");
                writer.WriteValue(Speaker);
            }

            if (!string.IsNullOrEmpty(LastModifiedBy))
            {
                writer.WritePropertyName("LastModifiedBy");
                writer.WriteValue(LastModifiedBy);
            }

            // Unlike the fields above, an empty LastModifiedDate is still written; only null is
            // left out.
            if (LastModifiedDate is not null)
            {
                writer.WritePropertyName("LastModifiedDate");
                writer.WriteValue(LastModifiedDate);
            }

            writer.WritePropertyName("LocalizationStatus");
            // Always written; a null LocalizationStatus throws here.
            writer.WriteValue(LocalizationStatus.ToString());

            if (Tags is not null && Tags.Any())
            {
                // Localisation File > Strings > "xx" > Tags
                writer.WritePropertyName("Tags");
                writer.WriteStartObject();
                foreach (var tag in Tags)
                {
                    writer.WritePropertyName(tag.Key);
                    writer.WriteValue(tag.Value.ToString());
                }
                writer.WriteEndObject();
                // End   Localisation File > Strings > "xx" > Tags
            }

            // Localisation File > Strings > "xx" > Translation
            if (Languages is not null && Languages.Count > 0)
            {
                writer.WritePropertyName("Languages");
                writer.WriteStartObject();

                // Localisation File > Strings > "xx" > Translation > "fr-FR"
                foreach (var lang in Languages)
                {
                    // Don't write the languages for which we have no text
                    if (string.IsNullOrEmpty(lang.Value.Text)) continue;
                    writer.WritePropertyName(lang.Key);

                    lang.Value.WriteTo(writer, version);
                }
                writer.WriteEndObject();
                // End   Localisation File > Strings > "xx" > Translation > "fr-FR"
            }
            // End   Localisation File > Strings > "xx" > Translation
            
        }
    }

    public class LocalisationLanguage
    {
        [JsonProperty("Text")]
        public string Text { get; set; }

        [JsonProperty("VoiceStatus")]
        public string VoiceStatus { get; set; }

        [JsonProperty("LocalizationStatus")]
        public string LocalizationStatus { get; set; }

        [JsonProperty("LastModifiedDate")] [Obsolete]
        public string LastModifiedDate { get; set; }

        /// <summary>
        /// Writes one language object, braces included; Text is always written, even when null.
        /// </summary>
        public void WriteTo(JsonWriter writer, int version)
        {
            // Localisation File > Strings > "xx" > Translation > "fr-FR"
            writer.WriteStartObject();

            // Localisation File > Strings > "xx" > Translation > "fr-FR" > Text
            writer.WritePropertyName("Text");
            writer.WriteValue(Text);

            // Localisation File > Strings > "xx" > Translation > "fr-FR" > LocalizationStatus
            if (!string.IsNullOrEmpty(LocalizationStatus))
            {
                writer.WritePropertyName("LocalizationStatus");
                writer.WriteValue(LocalizationStatus);
            }

            // Localisation File > Strings > "xx" > Translation > "fr-FR" > VoiceStatus
            if (!string.IsNullOrEmpty(VoiceStatus) && VoiceStatus != "NoWave")
            {
                writer.WritePropertyName("VoiceStatus");
                writer.WriteValue(VoiceStatus);
            }

            // Localisation File > Strings > "xx" > Translation > "fr-FR" > LastModifiedDate
            if (version == 2)
            {
                writer.WritePropertyName("LastModifiedDate");
                writer.WriteValue(LastModifiedDate);
            }

            writer.WriteEndObject();
            // End   Localisation File > Strings > "xx" > Translation > "fr-FR"
        }
    }
}
