/*
 * Checks how LocalisationFileRoot.Serialize writes a localisation file as JSON: the order of keys,
 * the natural sorting of languages and strings, which fields each file version writes, and which
 * empty fields it leaves out. It also checks JsonUtils.Serialize on a null root and the re-keying
 * of strings from version 2 to version 3. MakeFile builds the same sample data for every version.
 * Keys reads property names back in written order, so the tests can compare orders exactly.
 */
using System.Linq;
using KLMShared.LocFile;
using Newtonsoft.Json.Linq;
using Xunit;

#pragma warning disable CS0612 // UUID and LastModifiedDate are obsolete for the resolver, still written by WriteTo

namespace KLMShared.Tests
{
    public class LocFileStructureTests
    {
        /// <summary>
        /// Item10 is added before Item2, and it mixes empty, null and filled fields, so one sample
        /// shows both natural sorting and which empty values are dropped.
        /// </summary>
        private static LocalisationFileRoot MakeFile(int version)
        {
            NaturalSortedDictionary<LocalisationString> strings = new NaturalSortedDictionary<LocalisationString>();
            strings["Item10"] = new LocalisationString
            {
                UUID = "u10", Name = "Item10", Comment = "", Speaker = null, LastModifiedBy = "me",
                LastModifiedDate = "2026-01-02", LocalizationStatus = "Active",
                Tags = new NaturalSortedDictionary<string> { ["Mood"] = "Happy" },
                Languages = new NaturalSortedDictionary<LocalisationLanguage>
                {
                    ["en-US"] = new LocalisationLanguage { Text = "Hello", LocalizationStatus = "TranslationOk", VoiceStatus = "NoWave", LastModifiedDate = "d1" },
                    ["fr-FR"] = new LocalisationLanguage { Text = "", LocalizationStatus = "TranslationNeeded" },
                    ["de-DE"] = new LocalisationLanguage { Text = "Hallo", VoiceStatus = "Recorded" },
                },
            };
            strings["Item2"] = new LocalisationString { UUID = "u2", Name = "Item2", Comment = "c", Speaker = "Bob", LocalizationStatus = "PlaceHolder" };

            return new LocalisationFileRoot
            {
                LocalisationFile = new LocalisationFile
                {
                    Version = version,
                    UUID = "file-uuid",
                    Languages = new[] { "lang10", "lang2", "en-US" }.ToList(),
                    Strings = strings,
                },
            };
        }

        /// <summary>
        /// Returns the property names in document order. The cast throws if the token is an array
        /// or a plain value.
        /// </summary>
        private static string[] Keys(JToken token) => ((JObject)token).Properties().Select(p => p.Name).ToArray();

        [Fact]
        public void Serialize_Version3_WritesFixedOrderNamesAndSkipsEmptyFields()
        {
            LocalisationFileRoot root = MakeFile(3);

            JObject json = JObject.Parse(root.Serialize());
            JToken file = json["LocalisationFile"];

            Assert.Equal(new[] { "LocalisationFile" }, Keys(json));
            Assert.Equal(new[] { "Version", "UUID", "Languages", "Strings" }, Keys(file));
            // Natural order puts lang2 before lang10, where plain ordinal order would put lang10
            // first, and en-US sorts ahead of both.
            Assert.Equal(new[] { "en-US", "lang2", "lang10" }, file["Languages"].Values<string>());
            // Serialize is expected to sort the in-memory Languages list too, not only the JSON
            // copy.
            Assert.Equal(new[] { "en-US", "lang2", "lang10" }, root.LocalisationFile.Languages);
            Assert.Equal(new[] { "Item2", "Item10" }, Keys(file["Strings"]));

            JToken item10 = file["Strings"]["Item10"];
            // In version 3, UUID is left out even though it is set ("u10"), and so are the empty
            // Comment and the null Speaker.
            Assert.Equal(new[] { "Name", "LastModifiedBy", "LastModifiedDate", "LocalizationStatus", "Tags", "Languages" }, Keys(item10));
            Assert.Equal("Item10", (string)item10["Name"]);
            Assert.Equal("Happy", (string)item10["Tags"]["Mood"]);
            // fr-FR has empty Text, and it is expected to be left out entirely even though it has
            // a status.
            Assert.Equal(new[] { "de-DE", "en-US" }, Keys(item10["Languages"]));
            // The en-US VoiceStatus "NoWave" and its LastModifiedDate are expected to be omitted,
            // while de-DE keeps its "Recorded" VoiceStatus in the next check.
            Assert.Equal(new[] { "Text", "LocalizationStatus" }, Keys(item10["Languages"]["en-US"]));
            Assert.Equal(new[] { "Text", "VoiceStatus" }, Keys(item10["Languages"]["de-DE"]));

            // Item2 has a non-empty Comment and Speaker, so here both are kept.
            Assert.Equal(new[] { "Name", "Comment", "Speaker", "LocalizationStatus" }, Keys(file["Strings"]["Item2"]));
        }

        [Fact]
        public void Serialize_Version2_WritesUuidAndLanguageDates()
        {
            JToken strings = JObject.Parse(MakeFile(2).Serialize())["LocalisationFile"]["Strings"];

            // Version 2 writes UUID and leaves out Name, the reverse of version 3.
            Assert.Equal(new[] { "UUID", "Comment", "Speaker", "LocalizationStatus" }, Keys(strings["Item2"]));
            Assert.Equal("u2", (string)strings["Item2"]["UUID"]);
            Assert.Equal(new[] { "Text", "LocalizationStatus", "LastModifiedDate" }, Keys(strings["Item10"]["Languages"]["en-US"]));
            Assert.Equal("d1", (string)strings["Item10"]["Languages"]["en-US"]["LastModifiedDate"]);
            // In version 2 a language date that was never set is written as an explicit JSON null,
            // not skipped.
            Assert.Equal(JTokenType.Null, strings["Item10"]["Languages"]["de-DE"]["LastModifiedDate"].Type);
        }

        [Fact]
        public void JsonUtilsSerialize_NullRootGivesNull()
        {
            Assert.Null(JsonUtils.Serialize(null));
        }

        [Fact]
        public void ConvertStringsV2ToV3_RekeysByUuidAndKeepsKeyAsName()
        {
            NaturalSortedDictionary<LocalisationString> input = new NaturalSortedDictionary<LocalisationString>
            {
                ["Greeting"] = new LocalisationString { UUID = "u1" },
                ["Farewell"] = new LocalisationString { UUID = "u2" },
            };

            // Each string is expected to be re-keyed by its UUID, and its old key moves into Name.
            // Assert.Same shows that the input objects are reused, so their Name is set in place
            // and the input changes as well.
            NaturalSortedDictionary<LocalisationString> output = Utils.ConvertStringsV2ToV3(input);

            Assert.Equal(new[] { "u1", "u2" }, output.Keys);
            Assert.Equal("Greeting", output["u1"].Name);
            Assert.Equal("Farewell", output["u2"].Name);
            Assert.Same(input["Greeting"], output["u1"]);
        }
    }
}
