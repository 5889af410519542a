/*
 * Holds one localization entry: its dotted name, UUID, comment, speaker, modification stamp,
 * production status, tags and one EntryLanguageInfo per project language. It is loaded from a JSON
 * object (ReadFromJSon) or from a LocalisationString model (FromModel), and written back with
 * WriteToJSon or ToModel. Edits follow the IEditableObject cycle. BeginEdit snapshots a clone.
 * While editing, the setters validate and mark the entry and its LocFile dirty. EndEdit validates
 * the name and hands the change to the project's undo manager, and CancelEdit restores the
 * snapshot. The package's name-keyed map and the tree of EntryNode objects built from the name's
 * dot-separated fields both index the entry, and the Name setter, Register, Unregister and
 * InsertIntoNode keep them in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using AsoboMisc;
using AsoboMisc.Undo;
using AsoboMisc.WpfForms;
using AlnoBex.ViewModels;
using KLMShared.LocFile;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlnoBex.Models
{
    public class EntryDescriptor : ViewModel, IEditableObject, ICloneable, IEquatable<EntryDescriptor>
    {
        #region  ==================================================  static elements  =================================================

        /// <summary>
        /// Fixed format used when dates are written, both to JSON and to the model; reading goes
        /// through DateTime.TryParse or DateTime.Parse, so other parseable forms are accepted too.
        /// </summary>
        const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Space and colon are rejected by IsNameValid and replaced with '^' by
        /// RegenerateInvalidName.
        /// </summary>
        static private char[] forbiddenChars = { ' ' ,':' };

        /// <summary>
        /// A name is valid when it is not blank, holds no space or colon, and has no blank
        /// dot-separated segment. For example "menu.ok" passes, while "menu..ok", ".ok" and "ok."
        /// fail because Split yields an empty field.
        /// </summary>
        public static bool IsNameValid(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            // interdiction de certains char
            if (name.IndexOfAny(forbiddenChars) != -1)
            {
                return false;
            }

            // interdiction de namespace vides
            if (name.Split('.').Any(f => String.IsNullOrWhiteSpace(f)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Trims the outer whitespace, then turns each remaining space or colon into '^'. For
        /// example " my key:1 " becomes "my^key^1". Dot segments are not touched.
        /// </summary>
        public static void RegenerateInvalidName(ref string name)
        {
            string fixedname = name.Trim();

            for(int i = 0; i < forbiddenChars.Length; i++)
                fixedname = fixedname.Replace(forbiddenChars[i], '^');
            name = fixedname;
        }

        #endregion  // static elements

        #region Properties

        /// <summary>
        /// Only compares and, while editing, marks the entry dirty; it does not store the value.
        /// Callers run SetProperty right after, so when the file refuses to become dirty the
        /// ValidationException is thrown before the field changes. It returns true when the value
        /// differs, whether or not an edit is in progress.
        /// </summary>
        protected bool SetPropertyDirty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!Object.Equals(field, value))
            {
                if (this._IsEditing)
                {
                    if (!this.SetDirty())
                    {
                        throw new ValidationException("can't modify file"); // can't modify file
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each check that returns true rejects the value with its text, but the checks run only
        /// while editing; outside an edit any differing value is stored and notified.
        /// </summary>
        protected bool CheckSetProperty<T>(ref T field, T value, IEnumerable<(Func<T, bool> Check, string Text)> Checks, [CallerMemberName] string propertyName = null)
        {
            if (!Object.Equals(field, value))
            {
                // voir seter avec checks : https://www.codeproject.com/Articles/990484/Implementing-INotifyPropertyChanged
                if (this._IsEditing)
                {
                    foreach ((Func<T, bool> Check, string Text) check in Checks)
                    {
                        if (check.Item1(value))
                        {
                            throw new ValidationException(check.Item2);
                        }
                    }
                }
                field = value;
                RaisePropertyChanged(propertyName);
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Set through SetDirty, which also asks the LocFile, or directly by SetVersionDeprecated,
        /// which raises no notification.
        /// </summary>
        private bool _IsDirty = false;

        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                // Validation runs only inside an edit and only for a real change, so loading,
                // CopyFrom and CancelEdit can set any name. A name already in the package map is
                // allowed when it belongs to the same EntryId, which lets a copy carrying this
                // UUID keep its name.
                if (this._IsEditing && !Object.Equals(_Name, value))
                {
                    if (!IsNameValid(value))
                    {
                        throw new ValidationException(String.Format("Invalid key {0}", value));
                    }
                    if (this.LocFile != null)
                    {
                        if (Package.EntryDescriptors.Keys.Contains(value))
                        {
                            EntryDescriptor entry = Package.EntryDescriptors[value];
                            if (entry.EntryId != this.EntryId)
                                throw new ValidationException(String.Format("Duplicate key {0}", value));
                        }
                        if (!SetDirty())
                        {
                            throw new ValidationException("can't modify file");
                        }
                    }
                }
                // Captured before SetProperty overwrites the field, so the map entry under the
                // previous name can still be found.
                string oldName = this._Name;
                if (this.SetProperty(ref this._Name, value))
                {
                    // The package map is keyed by name: move the key when it holds this very entry
                    // under the old name. Clones share the LocFile and leave the map alone.
                    var entries = this.LocFile?.Package?.EntryDescriptors;
                    // For example, an entry registered as "menu.ok" and renamed "menu.yes" is
                    // removed from the map under "menu.ok" and stored under "menu.yes".
                    if (oldName != null && entries != null && entries.TryGetValue(oldName, out EntryDescriptor registered) && ReferenceEquals(registered, this))
                    {
                        entries.Remove(oldName);
                        entries[value] = this;
                    }
                }
            }
        }
        private string _Name;

        /// <summary>
        /// Looks up the current Name in the package map. It is a duplicate only when a different
        /// EntryId holds that name, and then the out value is that id; otherwise the out value is
        /// an empty string. Package must be reachable through LocFile.
        /// </summary>
        public bool IsDuplicate(out string duplicateEntryId)
        {
            duplicateEntryId = string.Empty;
            if (Package.EntryDescriptors.TryGetValue(Name, out EntryDescriptor entry))
            {
                bool isDup = entry.EntryId != this.EntryId;
                if (isDup)
                {
                    duplicateEntryId = entry.EntryId;
                }
                return isDup;
            }
            return false;
        }

        public bool IsDirty => this._IsDirty;
        /// <summary>
        /// Only the clean-to-dirty change consults LocFile.SetDirty. If the file refuses, nothing
        /// changes and false is returned, which callers turn into a ValidationException. Clearing
        /// the flag, or setting it when already dirty, skips the file and returns true.
        /// </summary>
        public bool SetDirty(bool dirty = true)
        {
            if (!this._IsDirty && dirty)
            {
                if (!this.LocFile.SetDirty())
                {
                    return false;
                }
            }
            if (this.SetProperty(ref this._IsDirty, dirty))
            {
            }
            return true;
        }

        /// <summary>
        /// Sets the flag without asking the LocFile or notifying. ReadFromJSon uses it when it has
        /// to generate a UUID, so the entry is written again with one.
        /// </summary>
        public void SetVersionDeprecated()
        {
            this._IsDirty = true;
        }

        /// <summary>
        /// Stamps the current local time and the project user name; a missing Package or Project
        /// leaves the author null.
        /// </summary>
        public void SetLastModificationDateAndAuthor()
        {
            this.LastModifiedDate = DateTime.Now;
            this.LastModifiedBy = this.LocFile.Package?.Project?.UserName;
        }

        public void SetTranslationNeeded()
        {
            foreach (KeyValuePair<LanguageDescription, EntryLanguageInfo> keyValuePair in this.Languages)
            {
                keyValuePair.Value.LocalizationStatus = ELanguageLocalizationStatus.TranslationNeeded;
            }
        }

        public string Comment
        {
            get
            {
                return this._Comment;
            }
            set
            {
                // Same pattern as the other plain setters below: the dirty check may throw during
                // an edit before anything is stored, then SetProperty stores and notifies.
                this.SetPropertyDirty(ref this._Comment, value);
                this.SetProperty(ref this._Comment, value);
            }
        }
        private string _Comment;

        public string SpeakerName
        {
            get
            {
                return this._SpeakerName;
            }
            set
            {
                this.SetPropertyDirty(ref this._SpeakerName, value);
                this.SetProperty(ref this._SpeakerName, value);
            }
        }
        private string _SpeakerName;

        public DateTime LastModifiedDate
        {
            get
            {
                return this._LastModifiedDate;
            }
            set
            {
                this.SetPropertyDirty(ref this._LastModifiedDate, value);
                this.SetProperty(ref this._LastModifiedDate, value);
            }
        }
        private DateTime _LastModifiedDate;

        /// <summary>
        /// Empty for an unset date (DateTime default); otherwise current-culture formatting, unlike
        /// the fixed DateTimeFormat used when saving.
        /// </summary>
        public string FormattedLastModifiedDate => (LastModifiedDate == default ? "" : LastModifiedDate.ToString());

        public string LastModifiedBy
        {
            get
            {
                return this._LastModifiedBy;
            }
            set
            {
                this.SetPropertyDirty(ref this._LastModifiedBy, value);
                this.SetProperty(ref this._LastModifiedBy, value);
            }
        }
        private string _LastModifiedBy;

        /// <summary>
        /// Zero is omitted from JSON, while ToModel writes it as text in every case.
        /// </summary>
        public int TextVersionInfo
        {
            get
            {
                return this._TextVersionInfo;
            }
            set
            {
                this.SetPropertyDirty(ref this._TextVersionInfo, value);
                this.SetProperty(ref this._TextVersionInfo, value);
            }
        }
        private int _TextVersionInfo = 0;

        public EEntryLocalizationStatus ProductionStatus
        {
            get
            {
                return this._productionStatus;
            }
            // Assigning any status, even the current one, resets every language: Active sets
            // TranslationNeeded and every other value sets TranslationOk. ReadFromJSon, FromModel
            // and CopyFrom therefore set this before they fill the per-language statuses, or those
            // would be overwritten.
            set
            {
                this.SetPropertyDirty(ref this._productionStatus, value);
                this.SetProperty(ref this._productionStatus, value);

                foreach (var language in this.Languages)
                {
                    if (value != EEntryLocalizationStatus.Active)
                        language.Value.LocalizationStatus = ELanguageLocalizationStatus.TranslationOk;
                    else
                        language.Value.LocalizationStatus = ELanguageLocalizationStatus.TranslationNeeded;
                }
            }
        }
        private EEntryLocalizationStatus _productionStatus;

        /// <summary>
        /// Tag name to value. ReadFromJSon adds with Add, so a tag name already present throws.
        /// </summary>
        public Dictionary<string, string> Tags { get; set; } = new Dictionary<string, string>();

        public bool IsUpdating { get; set; } = false;
        public void SetUpdating(bool updating)
        {
            IsUpdating = updating;
        }

        /// <summary>
        /// Both Package and Project go through LocFile, so they throw when LocFile is null.
        /// </summary>
        public PackageViewModel Package => this.LocFile.Package;

        public LocFileViewModel LocFile { get; set; }
        public Guid UUID { get; set; }
        /// <summary>
        /// The UUID in its default hyphenated text form; duplicate checks compare identity by this
        /// string rather than by reference.
        /// </summary>
        public string EntryId => $"{this.UUID}";
        /// <summary>
        /// Filled by both InsertIntoNode overloads from the current Name.
        /// </summary>
        public List<string> EntryNameFields; // [NameField0, NameField1, ...],  Name = NameField0[.NameField1[...]]

        public Dictionary<string, string> EntryFields { get; private set; } = new Dictionary<string, string>();

        public EntryFieldsDict EntryFieldsView { get; private set; }

        /// <summary>
        /// Keeps a reference to the dictionary it was given, so reads see later changes. A missing
        /// key yields "" rather than an exception.
        /// </summary>
        public class EntryFieldsDict
        {
            private Dictionary<string, string> _EntryFields;
            public EntryFieldsDict(Dictionary<string, string> EntryFields)
            {
                _EntryFields = EntryFields;
            }

            public string this[string index]
            {
                get 
                {
                    if(!this._EntryFields.TryGetValue(index, out string ret))
                    {
                        ret = "";
                    }
                    return ret;
                }
            }
        }

        public Dictionary<LanguageDescription, EntryLanguageInfo> Languages { get; set; } = new Dictionary<LanguageDescription, EntryLanguageInfo>();
        /// <summary>
        /// Returns the new info, or null when the language is already present. The subscription
        /// makes any change inside a language info raise a change notification for Languages on the
        /// entry.
        /// </summary>
        public EntryLanguageInfo AddLanguage(LanguageDescription language)
        {
            if (!this.Languages.ContainsKey(language))
            {
                EntryLanguageInfo entryLanguageInfo = new EntryLanguageInfo(this, language);
                this.Languages.Add(language, entryLanguageInfo);
                entryLanguageInfo.PropertyChanged += EntryLanguageInfo_PropertyChanged;
                return entryLanguageInfo;
            }
            else
            {
                // Translation Already exists
                return null;
            }
        }
        /// <summary>
        /// Unsubscribes the handler added by AddLanguage so a removed info no longer raises
        /// notifications on this entry.
        /// </summary>
        public bool RemoveLanguage(LanguageDescription language)
        {
            bool languageRemoved = false;
            if (this.Languages.TryGetValue(language, out EntryLanguageInfo entryLanguageInfo))
            {
                this.Languages.Remove(language);
                entryLanguageInfo.PropertyChanged -= EntryLanguageInfo_PropertyChanged;
                languageRemoved = true;
            }
            return languageRemoved;
        }
        private void EntryLanguageInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(this.Languages));
        }

        public EntryNode EntryNode
        {
            get => this._EntryNode;
            set => this.SetProperty(ref this._EntryNode, value);
        }
        private EntryNode _EntryNode;

        public Project Project => this.LocFile.Project;

        bool _IsEditing = false;
        EntryDescriptor _EditionClone = null;
        private bool _IsCreating = false;

        /// <summary>
        /// Constructor for a brand-new entry: it gets a fresh UUID, the PlaceHolder status and the
        /// current stamp. Languages are created last by Initlanguages, so the status loops before
        /// it see an empty dictionary, and the new infos keep the status EntryLanguageInfo starts
        /// with.
        /// </summary>
        public EntryDescriptor(LocFileViewModel locFile)
        {
            this.UUID = Guid.NewGuid();
            this.LocFile = locFile;
            this.ProductionStatus = EEntryLocalizationStatus.PlaceHolder;
            foreach (KeyValuePair<LanguageDescription, EntryLanguageInfo> keyValuePair in this.Languages)
            {
                keyValuePair.Value.LocalizationStatus = ELanguageLocalizationStatus.TranslationOk;
            }
            this.SetLastModificationDateAndAuthor();
            Initlanguages();
        }

        // via json
        public EntryDescriptor(LocFileViewModel locFile, string name, int versionNumber, JObject JSonStringObject)
        {
            // Name is set before LocFile, and no edit is running, so the Name setter neither
            // validates nor touches the package map. Initlanguages must run before ReadFromJSon,
            // which fills only languages already present.
            this.Name = name;
            LocFile = locFile;
            Initlanguages();
            ReadFromJSon(versionNumber, JSonStringObject);
        }

        // via LocFile
        public EntryDescriptor(LocFileViewModel locFile, int modelVersion, string modelKey, LocalisationString model)
        {
            // Languages are created before FromModel because LoadLanguagesFromModel fills only
            // existing language infos.
            LocFile = locFile;
            Initlanguages();
            FromModel(modelVersion, modelKey, model);
        }


        /// <summary>
        /// Requires LocFile and its Project; one info per project language, and AddLanguage ignores
        /// repeats.
        /// </summary>
        private void Initlanguages()
        {
            foreach (LanguageDescription language in this.Project.ProjectLanguages)
            {
                AddLanguage(language);
            }
        }

        /// <summary>
        /// The fresh instance has no languages yet, so every language info comes from the factory
        /// passed in CopyFrom.
        /// </summary>
        public EntryDescriptor(EntryDescriptor source)
        {
            CopyFrom(source);
        }

        public void CopyFrom(EntryDescriptor source)
        {
            // LocFile comes first because the setters below reach the package and file through it.
            // UUID precedes Name so that the Name setter's duplicate check compares against the
            // source's EntryId.
            LocFile = source.LocFile;
            UUID = source.UUID;
            Name = source.Name;
            Comment = source.Comment;
            SpeakerName = source.SpeakerName;
            LastModifiedDate = source.LastModifiedDate;
            LastModifiedBy = source.LastModifiedBy;
            ProductionStatus = source.ProductionStatus;
            // Values go into the infos this entry already has, so the objects that undo actions hold
            // stay attached; LinqExtensions.CopyFrom then only adds and removes languages.
            foreach (var language in source.Languages)
            {
                if (this.Languages.TryGetValue(language.Key, out EntryLanguageInfo info))
                {
                    info.CopyFrom(language.Value);
                }
            }
            // Returns whether the language set changed; only then is a Languages notification
            // raised.
            bool languagesHaveChanged = LinqExtensions.CopyFrom(
                this.Languages,
                source.Languages,
                (EntryLanguageInfo srcLanguage) => new EntryLanguageInfo(this, srcLanguage)
            );
            if (languagesHaveChanged)
            {
                this.RaisePropertyChanged(nameof(this.Languages));
            }
            bool tagsHaveChanged = LinqExtensions.CopyFrom(this.Tags, source.Tags);
            if (tagsHaveChanged)
            {
                this.RaisePropertyChanged(nameof(this.Tags));
            }
            // Runs on every copy, including a fresh Clone, so copying asks the shared LocFile to
            // become dirty when this entry was clean.
            this.SetDirty();
        }

        public void ReadFromJSon(int versionNumber,JObject JSonStringObject)
        {
            // From format version 3 the UUID is read from the object. A missing UUID, or an older
            // version, gets a new one and the entry is flagged dirty so it is saved with it.
            if (versionNumber >= 3)
            {
                Guid? uuid = (Guid?)JSonStringObject["UUID"];
                if (uuid != null)
                {
                    UUID = uuid.Value;
                }
                else
                {
                    UUID = Guid.NewGuid();
                    SetVersionDeprecated();  // backup in new format
                }
            }
            else
            {
                UUID = Guid.NewGuid();
                SetVersionDeprecated();  // backup in new format
            }

            string speakerName = JSonStringObject["Speaker"]?.ToString();
            if (speakerName != null)
            {
                SpeakerName = speakerName;
            }

            string commentText = JSonStringObject["Comment"]?.ToString();
            if (commentText != null)
            {
                Comment = commentText;
            }

            // Fields that are missing or unparseable leave the current values alone, except the
            // statuses, which fall back to defaults.
            string lastModifiedDateString = JSonStringObject["LastModifiedDate"]?.ToString();
            if (DateTime.TryParse(lastModifiedDateString, out DateTime lastModifiedDateResult))
            {
                LastModifiedDate = lastModifiedDateResult;
            }

            string lastModifiedBy = JSonStringObject["LastModifiedBy"]?.ToString();
            if (lastModifiedBy != null)
            {
                LastModifiedBy = lastModifiedBy;
            }

            string textVersionString = JSonStringObject["TextVersion"]?.ToString();
            if (textVersionString != null)
            {
                // Convert.ToInt32 throws a FormatException on non-numeric text.
                TextVersionInfo = Convert.ToInt32(textVersionString);
            }

            // Parsing ignores case, so "active" and "Active" both match; an absent or unknown
            // value gives Active.
            string localizationStatusString = JSonStringObject["LocalizationStatus"]?.ToString();
            if (localizationStatusString != null && Enum.TryParse(localizationStatusString, true, out EEntryLocalizationStatus locStatus))
            {
                ProductionStatus = locStatus;
            }
            else
            {
                ProductionStatus = EEntryLocalizationStatus.Active;
            }

            // The direct cast throws if "Languages" holds something other than an object.
            JObject languagesObject = (JObject)JSonStringObject["Languages"];
            if (languagesObject != null)
            {
                foreach (JProperty languageProperty in languagesObject.Properties())
                {
                    string languageIsoName = languageProperty.Name;
                    JObject languageObject = languageProperty.Value.ToObject<JObject>();
                    string languageText = languageObject["Text"]?.ToString();

                    // Languages are matched by IsoCode against this entry's infos, which come from
                    // the project languages. An unknown code shows a message box and its values
                    // are dropped.
                    LanguageDescription languageDescription = Languages.Keys.FirstOrDefault(key => key.IsoCode == languageIsoName);
                    if (languageDescription == null)
                    {
                        // la langue n'existe pas pour ce projet
                        MessageBoxEx.Show("entry error", $"entry {this.Name} of loc File {this.LocFile.FilePath} references the language {languageIsoName} which is not listed in the loc file\nValues for this language will be discarded");
                    }
                    else
                    {
                        EntryLanguageInfo languageInfo = Languages[languageDescription];
                        bool hadLineBreak = false;
                        // A text holding the two-character sequences backslash-r or backslash-n
                        // gets them turned into real CR and LF, and the entry is marked dirty so
                        // the converted text is saved. JsonWriter writes real line breaks as
                        // standard JSON escapes, which read back directly.
                        if (languageText.IndexOf("\\r") != -1)
                            hadLineBreak = true;
                        if(languageText.IndexOf("\\n") != -1)
                            hadLineBreak = true;
                        if (hadLineBreak)
                        {
                            languageInfo.Text = languageText.Replace("\\r", "\r").Replace("\\n", "\n");
                            this.SetDirty();
                        }
                        else
                            languageInfo.Text = languageText;


                        // Status defaults to TranslationOk and voice to NoWave when absent or
                        // unparseable; the language date is kept only if it parses.
                        string translLocalizationStatusString = languageObject["LocalizationStatus"]?.ToString();
                        if (translLocalizationStatusString != null && Enum.TryParse(translLocalizationStatusString, true, out ELanguageLocalizationStatus translLocStatus))
                        {
                            languageInfo.LocalizationStatus = translLocStatus;
                        }
                        else
                        {
                            languageInfo.LocalizationStatus = ELanguageLocalizationStatus.TranslationOk;
                        }

                        string voiceStatusString = languageObject["VoiceStatus"]?.ToString();
                        if (voiceStatusString != null && Enum.TryParse(voiceStatusString, true, out EVoiceStatus voiceStatus))
                        {
                            languageInfo.VoiceStatus = voiceStatus;
                        }
                        else
                        {
                            languageInfo.VoiceStatus = EVoiceStatus.NoWave;
                        }

                        string languageLastModifiedDateString = languageObject["LastModifiedDate"]?.ToString();
                        if (DateTime.TryParse(languageLastModifiedDateString, out DateTime languageLastModifiedDateResult))
                        {
                            languageInfo.LastModifiedDate = languageLastModifiedDateResult;
                        }
                    }
                }
            }

            JObject tagsObject = (JObject)JSonStringObject["Tags"];
            if (tagsObject != null)
            {
                foreach (JProperty tagProperty in tagsObject.Properties())
                {
                    string tagName = tagProperty.Name;
                    // Each tag name is registered with the project first. A null description skips
                    // the tag, so its value is not stored.
                    TagDescription tagDescription = this.Project.GetOrCreateTagDescription(tagName);
                    if (tagDescription != null)
                    {
                        string tagValue = tagProperty.Value?.ToString();
                        this.Tags.Add(tagName, tagValue);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a property named after Name, then its object, so the writer must be positioned
        /// inside an open object. Empty or default fields are omitted, and LocalizationStatus is
        /// written in every case.
        /// </summary>
        public void WriteToJSon(JsonWriter jSonWriter)
        {
            jSonWriter.WritePropertyName(Name);
            jSonWriter.WriteStartObject();

            jSonWriter.WritePropertyName("UUID");
            jSonWriter.WriteValue(UUID);

            if(!String.IsNullOrEmpty(Comment))
            {
                jSonWriter.WritePropertyName("Comment");
                jSonWriter.WriteValue(Comment);
            }

            if (!string.IsNullOrEmpty(SpeakerName))
            {
                jSonWriter.WritePropertyName("Speaker");
                jSonWriter.WriteValue(SpeakerName);
            }

            if (!string.IsNullOrEmpty(LastModifiedBy))
            {
                jSonWriter.WritePropertyName("LastModifiedBy");
                jSonWriter.WriteValue(LastModifiedBy);
            }

            if (LastModifiedDate != default)
            {
                jSonWriter.WritePropertyName("LastModifiedDate");
                jSonWriter.WriteValue(LastModifiedDate.ToString(DateTimeFormat));
            }

            if (TextVersionInfo != 0)
            {
                jSonWriter.WritePropertyName("TextVersion");
                jSonWriter.WriteValue(TextVersionInfo);
            }

            jSonWriter.WritePropertyName("LocalizationStatus");
            jSonWriter.WriteValue(ProductionStatus.ToString());

            if (Tags.Any())
            {
                jSonWriter.WritePropertyName("Tags");
                jSonWriter.WriteStartObject();
                foreach (KeyValuePair<string, string> keyValuePair in this.Tags)
                {
                    jSonWriter.WritePropertyName(keyValuePair.Key);
                    jSonWriter.WriteValue(keyValuePair.Value.ToString());
                }
                jSonWriter.WriteEndObject();
            }


            // Languages whose info reports IsEmpty are left out of the file.
            var nonEmptyLanguages = Languages.Where(l => !l.Value.IsEmpty);

            if (nonEmptyLanguages.Any())
            {
                jSonWriter.WritePropertyName("Languages");
                // Sorting by IsoCode with NaturalStringComparer gives a file order that does not
                // depend on dictionary order.
                var orderedLanguages = nonEmptyLanguages.OrderBy(x => x.Key.IsoCode, new NaturalStringComparer()).ToList();
                jSonWriter.WriteStartObject();
                foreach (KeyValuePair<LanguageDescription, EntryLanguageInfo> keyValuePair in orderedLanguages)
                {
                    jSonWriter.WritePropertyName(keyValuePair.Key.IsoCode);

                    jSonWriter.WriteStartObject();
                    jSonWriter.WritePropertyName("Text");
                    jSonWriter.WriteValue(keyValuePair.Value.Text);

                    jSonWriter.WritePropertyName("LocalizationStatus");
                    jSonWriter.WriteValue(keyValuePair.Value.LocalizationStatus.ToString());

                    if (keyValuePair.Value.VoiceStatus != EVoiceStatus.NoWave)
                    {
                        jSonWriter.WritePropertyName("VoiceStatus");
                        jSonWriter.WriteValue(keyValuePair.Value.VoiceStatus.ToString());
                    }

                    if (keyValuePair.Value.LastModifiedDate != default)
                    {
                        jSonWriter.WritePropertyName("LastModifiedDate");
                        jSonWriter.WriteValue(keyValuePair.Value.LastModifiedDate.ToString(DateTimeFormat));
                    }
                    jSonWriter.WriteEndObject();
                }
                jSonWriter.WriteEndObject();
                
            }
            jSonWriter.WriteEndObject();
        }

        #endregion // Properties

        // --------------------------------------------------

        private EntryDescriptor()
        {
            // Wraps the same EntryFields instance, so the view reflects later changes to it.
            this.EntryFieldsView = new EntryFieldsDict(this.EntryFields);
        }

        /// <summary>
        /// Requires a tree node; EntryNode is set by InsertIntoNode.
        /// </summary>
        public void FindInTreeView()
        {
            this.EntryNode.IsExpanded = true;
            this.EntryNode.IsSelected = true;
        }

        public void Desinit()
        {
            Unregister();
        }

        public bool IsEditing => this._IsEditing;

        /// <summary>
        /// Must be called before BeginEdit, so no snapshot is taken and EndEdit or CancelEdit take
        /// the creation path.
        /// </summary>
        public void SetCreating()
        {
            this._IsCreating = true;
        }

        /// <summary>
        /// A second BeginEdit during an edit is ignored, so the snapshot stays the state from the
        /// first call.
        /// </summary>
        public void BeginEdit()
        {
            if (!this._IsEditing)
            {
                this._IsEditing = true;
                if (!this._IsCreating)
                {
                    // save original copy
                    this._EditionClone = this.Clone();
                }
            }
        }
        public void EndEdit()
        {
            if (this._IsEditing)
            {
                // If the file cannot be marked dirty, or a check below throws, the edit stays open
                // with _IsEditing still true, so the caller can correct it or cancel.
                if (!this.SetDirty())
                {
                    throw new ValidationException("can't modify file"); // can't modify file
                }
                if (this._IsCreating)
                {
                    if (!IsNameValid(this.Name))
                    {
                        throw new ValidationException("Invalid key");
                    }
                    if (this.IsDuplicate(out string duplicateEntry))
                    {
                        throw new ValidationException($"Entry already existing with id:{duplicateEntry}");
                    }
                    // commencer par enregistrer => fait par le ctor de CreateEntryAction
                    this.Project.UndoManager.AskFor(new CreateEntryAction(this), false);
                    // Cleared only after the action is queued; a failed validation keeps the entry
                    // in creation mode.
                    this._IsCreating = false;
                }
                else
                {
                    if (!IsNameValid(this.Name))
                    {
                        throw new ValidationException("Invalid key");
                    }
                    if (this.IsDuplicate(out string duplicateEntry))
                    {
                        throw new ValidationException($"Entry already existing with id:{duplicateEntry}");
                    }
                    // The edited content is applied through the action's Do, which stamps it, flags the
                    // translations, inserts the entry into its node (new parents if the name changed) and saves.
                    var edited = this.Clone();
                    // This restore runs while _IsEditing is still true, so the setters' name
                    // checks and dirty marking run during CopyFrom. The duplicate check passes
                    // because the snapshot has the same UUID. The undo action then holds both the
                    // original state and the edited copy.
                    this.CopyFrom(this._EditionClone);
                    this.Project.UndoManager.AskFor(new ChangeEntryAction(targetEntry: this, updateFromEntry: edited), false);
                    this._EditionClone = null;
                }
                this._IsEditing = false;
            }
        }

        public void CancelEdit()
        {
            if (this._IsEditing)
            {
                this._IsEditing = false;
                // An unfinished new entry is passed to Project.EntryRemoved rather than restored,
                // since no snapshot was taken for it.
                if (this._IsCreating)
                {
                    this._IsCreating = false;
                    this.Project.EntryRemoved(this);
                }
                else
                {
                    // Outside the edit, the name checks don't run and the Name setter moves the key back.
                    this.CopyFrom(this._EditionClone);
                }
                this._EditionClone = null;
            }
        }

        /// <summary>
        /// Marks the file dirty, ignoring whether it accepted, and stamps date and author only for
        /// new entries before registering.
        /// </summary>
        public EntryNode RegisterEntry(bool isNewEntry = true)
        {
            this.LocFile.SetDirty();
            if (isNewEntry)
            {
                this.SetLastModificationDateAndAuthor();
            }

            return this.Register();
        }

        /// <summary>
        /// Adds the entry to the package map, then places it in the tree. Any exception is reported
        /// in a message box, and the method then returns null instead of a node.
        /// </summary>
        public EntryNode Register()
        {
            EntryNode ret = null;
            try
            {
                this.LocFile.Package?.AddEntry(this);

                ret = InsertIntoNode();
            }
            catch(Exception ex)
            {
                MessageBoxEx.Show("Error when registering an entry", $"registering the entry {this.Name}, locId = {UUID}, from file {this.LocFile.Name}, in package {this.LocFile.Package.Name}, error: {ex.Message}");
            }
            return ret;
        }
        /// <summary>
        /// Marks the file dirty, then removes the entry from its tree node before removing it from
        /// the package map.
        /// </summary>
        public void Unregister()
        {
            this.LocFile.SetDirty();
            this.RemoveFromNode();
            this.LocFile.Package?.RemoveEntry(this);
        }

        public EntryNode InsertIntoNode()
        {
            IEntryNodeParent parent = this.LocFile;
            // For example, "menu.main.title" walks or creates "menu" at level 0 and "main" at
            // level 1 under the LocFile, then "title" at level 2 as the leaf. Children are matched
            // by Name, and a node that already exists keeps the leaf flag it was created with.
            EntryNameFields = this.Name.Split('.').ToList();
            EntryNode entryNode = null;
            int fieldCount = EntryNameFields.Count;
            int iField = 0;
            foreach(var subNodeName in EntryNameFields)
            {
                entryNode = parent.ChildNodes.FirstOrDefault(cn => cn.Name == subNodeName);
                if (entryNode == null)
                {
                    bool isLeaf = (iField == fieldCount - 1);
                    entryNode = new EntryNode(subNodeName, iField, parent, this.LocFile, isLeaf); // subNodeName, level, <parent>
                    parent.ChildNodes.Add(entryNode);
                }
                parent = entryNode;
                iField++;
            }
            // An entry that already sits in another node (after a rename) is taken out of it
            // afterwards, so it is only ever listed in one node and the pruning of the emptied old
            // node stops at the new one.
            if(this.EntryNode != entryNode)
            {
                EntryNode oldNode = this.EntryNode;
                entryNode.Entries.Add(this);
                this.EntryNode = entryNode;
                oldNode?.RemoveEntry(this);
            }
            return entryNode;
        }

        /// <summary>
        /// Bulk placement keyed by full dotted prefix rather than by scanning ChildNodes. The same
        /// dictionary is passed for many entries, so nodes are shared. Unlike the other overload,
        /// it adds the entry to the leaf without checking for a previous node.
        /// </summary>
        public EntryNode InsertIntoNode(Dictionary<string, EntryNode> existingNodes)
        {
            EntryNameFields = this.Name.Split('.').ToList();
            if (EntryNameFields.Count == 0)
            {
                throw new Exception("Entry name " + Name + " is invalid (split '.' returned 0)");
            }
            IEntryNodeParent parent = this.LocFile;
            // The key grows one field per level: "menu", then "menu.main", then "menu.main.title",
            // so equal segment names under different parents stay distinct.
            string searchKey = EntryNameFields[0];
            for (int iName = 0; iName < EntryNameFields.Count; iName++)
            {
                bool isLeaf = (iName == EntryNameFields.Count - 1);

                if ( !existingNodes.TryGetValue(searchKey, out EntryNode entryNode) )
                {
                    entryNode = new EntryNode(EntryNameFields[iName], iName, parent, this.LocFile, isLeaf, false);
                    existingNodes.Add(searchKey, entryNode);
                    parent.ChildNodes.Add(entryNode);
                }
                if(isLeaf)
                {
                    entryNode.Entries.Add(this);
                    this.EntryNode = entryNode;
                }
                else
                {
                    parent = entryNode;
                    searchKey += "." + EntryNameFields[iName + 1];
                }
            }
            return this.EntryNode;
        }

        /// <summary>
        /// Does nothing when the entry is not in the tree; otherwise it detaches from the node and
        /// clears the link.
        /// </summary>
        public void RemoveFromNode()
        {
            if(this.EntryNode != null)
            {
                this.EntryNode.RemoveEntry(this);
                this.EntryNode = null;
            }
        }

        /// <summary>
        /// The copy shares LocFile and UUID but gets its own language infos and tags through
        /// CopyFrom.
        /// </summary>
        public EntryDescriptor Clone()
        {
            return new EntryDescriptor(this);
        }

        object ICloneable.Clone()
        {
            var clone = new EntryDescriptor(this);
            return clone;
        }

        /// <summary>
        /// A null or a non-EntryDescriptor argument gives false; otherwise the typed overload
        /// decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            EntryDescriptor objAsEntry = obj as EntryDescriptor;

            if (objAsEntry == null)
                return false;
            else
                return Equals(objAsEntry);
        }
        
        /// <summary>
        /// Compares content only: Name, Comment, speaker, date, author, status, languages and tags
        /// by value. UUID and TextVersionInfo are not compared, so two entries with different
        /// identities can be equal.
        /// </summary>
        public bool Equals(EntryDescriptor other)
        {
            if (!string.Equals(this.Name, other.Name))
            {
                return false;
            }
            if (!string.Equals(this.Comment, other.Comment))
            {
                return false;
            }
            if (!string.Equals(this.SpeakerName, other.SpeakerName))
            {
                return false;
            }
            if (!Object.Equals(this.LastModifiedDate, other.LastModifiedDate))
            {
                return false;
            }
            if (!string.Equals(this.LastModifiedBy, other.LastModifiedBy))
            {
                return false;
            }
            if (!this.ProductionStatus.Equals(other.ProductionStatus))
            {
                return false;
            }
            if (!LinqExtensions.ValueEquals(this.Languages, other.Languages))
            {
                return false;
            }
            if (!LinqExtensions.ValueEquals(this.Tags,other.Tags))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds up the hash codes of most of the compared fields; the int sum wraps on overflow.
        /// Tags and TextVersionInfo do not take part.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            if (this.Name != null)
                hash += this.Name.GetHashCode();
            if (this.Comment != null)
                hash += this.Comment.GetHashCode();
            if (this.SpeakerName != null)
                hash += this.SpeakerName.GetHashCode();
            hash += this.LastModifiedDate.GetHashCode();
            if (this.LastModifiedBy != null)
                hash += this.LastModifiedBy.GetHashCode();
            hash += this.ProductionStatus.GetHashCode();
            int languagesHash = 0;
            foreach (var language in this.Languages)
                languagesHash += language.Value.GetHashCode();
            return hash + languagesHash ;
        }

        /// <summary>
        /// Dots become underscores before the extension is added. For example "menu.main.title"
        /// gives "menu_main_title.wav".
        /// </summary>
        public string GetEntryWavFilename()
        {
            return Path.ChangeExtension(Name.Replace('.', '_'), ".wav");
        }
        /// <summary>
        /// Takes the loc file's folder, deletes the first occurrence of "Localization" from it, and
        /// appends Sound and the language IsoCode. For example "Game\Localization" becomes "Game\"
        /// and then "Game\Sound\fr-FR". The match is case-sensitive and can fall inside a longer
        /// folder name.
        /// </summary>
        public string GetWaveFolderPath(LanguageDescription language)
        {
            string locFilePath = Path.GetDirectoryName(this.LocFile.FilePath);
            string strToRemove = @"Localization";
            int idx = locFilePath.IndexOf(strToRemove); // supprimer le premier \Localization du chemin du fichier loc
            if (idx != -1)
                locFilePath = locFilePath.Remove(idx, strToRemove.Length);
            string soundsFolder = "Sound";
            string soundsIso = language.IsoCode;
            return Path.Combine(locFilePath, soundsFolder, soundsIso);
        }
        public string GetWaveFilePath(LanguageDescription language)
        {
            return Path.Combine(GetWaveFolderPath(language), GetEntryWavFilename());
        }

        // Model Version 1
        // - Only one language (english)
        // - PackageName, File names, and entry names not available
        //
        // Model Version 2
        // - All languages
        // - KeyName is available
        //
        // Model Version 3
        // - All languages
        // - PackageName, File names, and entry names available
        //
        public LocalisationString ToModel()
        {
            // Unlike WriteToJSon, this writes every language, empty ones included, and always
            // writes the date, even when it is unset. Language dates are not carried over.
            var model = new LocalisationString();

            model.Speaker = this.SpeakerName;
            model.TextVersion = this.TextVersionInfo.ToString();

            model.Languages = new NaturalSortedDictionary<LocalisationLanguage>();

            foreach (var l in this.Languages)
            {
                var lc = new LocalisationLanguage();
                lc.LocalizationStatus = l.Value.LocalizationStatus.ToString();
                lc.VoiceStatus = l.Value.VoiceStatus.ToString();
                lc.Text = l.Value.Text;
                model.Languages.Add(l.Value.LanguageIsoCode, lc);
            }
            
            model.UUID = this.UUID.ToString();
            model.Name = this.Name;
            model.LocalizationStatus = this.ProductionStatus.ToString();
            model.Comment = this.Comment;
            model.LastModifiedBy = this.LastModifiedBy;
            model.LastModifiedDate = this.LastModifiedDate.ToString(DateTimeFormat);

            if (this.Tags != null)
            {
                model.Tags = new NaturalSortedDictionary<string>(this.Tags);
            }

            return model;
        }

        public void FromModel(int modelVersion, string modelKey, LocalisationString model)
        {
            // First try to load stuff in the most generic way

            if (modelVersion == 2)
            {
                // Very old model version, we don't have all the data, so we make it up from what's
                // available, trying not to break existing stuff.

                this.Name = modelKey;
                // Version 2 keys the entry by its name and stores the UUID in the model.
                this.UUID = Guid.Parse(model.UUID);
            }
            else if (modelVersion == 3)
            {
                // This is the correct way, we have all the data

                this.Name = model.Name;
                // Version 3 keys by UUID and stores the name in the model. Guid.Parse throws on
                // malformed text, and any other version number, 1 included, throws below.
                this.UUID = Guid.Parse(modelKey);
            }
            else
            {
                throw new Exception("Invalid model version");
            }

            // Load language-independent stuff

            this.SpeakerName = SafeString(model.Speaker);

            // Text version

            if (!String.IsNullOrEmpty(model.TextVersion))
            {
                // int.Parse throws on non-numeric text, since this call has no fallback.
                this.TextVersionInfo = int.Parse(model.TextVersion);
            }

            // Entry status, default to active, override if loc file says otherwise

            this.ProductionStatus = EEntryLocalizationStatus.Active;

            try
            {
                if (!String.IsNullOrEmpty(model.LocalizationStatus))
                {
                    // The entry status is parsed case-sensitively here, while the language
                    // statuses below ignore case; a failed parse keeps Active.
                    this.ProductionStatus = Enum.Parse<EEntryLocalizationStatus>(model.LocalizationStatus);
                }
            }
            catch
            {
                // Ignore we're falling back to a default value
            }

            // Comments

            this.Comment = SafeString(model.Comment);

            // Last modified at and by, set default to now, override if loc file says otherwise

            this.LastModifiedBy = SafeString(model.LastModifiedBy);
            // Defaults to now, so a model with no date or a bad one gets the load time, whereas
            // ReadFromJSon keeps the existing date.
            this.LastModifiedDate = DateTime.Now;
            try
            {
                if (!String.IsNullOrEmpty(model.LastModifiedDate))
                {
                    this.LastModifiedDate = DateTime.Parse(model.LastModifiedDate);
                }
            }
            catch
            {
                // Ignore we're falling back to a default value
            }

            // Load languages

            LoadLanguagesFromModel(model);
        }

        /// <summary>
        /// Fills only languages the entry already has and silently skips unknown iso codes, where
        /// the JSON reader shows a message. Language dates are not read.
        /// </summary>
        private void LoadLanguagesFromModel(LocalisationString model)
        {
            if (model.Languages == null)
            {
                return;
            }

            foreach (var translation in model.Languages)
            {
                var languageIsoName = translation.Key;

                LanguageDescription languageDescription = Languages.Keys.FirstOrDefault(key => key.IsoCode == languageIsoName);
                if (languageDescription == null)
                {
                    continue;
                }
                var languageInfo = Languages[languageDescription];

                // By default all languages are "translation OK"

                languageInfo.LocalizationStatus = ELanguageLocalizationStatus.TranslationOk;

                // Change only if available in the loc file

                try
                {
                    if (!String.IsNullOrEmpty(translation.Value.LocalizationStatus))
                    {
                        // Falls back to TranslationOk when the status is missing or unparseable.
                        languageInfo.LocalizationStatus = Enum.Parse<ELanguageLocalizationStatus>(translation.Value.LocalizationStatus, true); 
                    }
                }
                catch
                {
                    // Ignore exception and fall back to default
                }

                // Text itself

                languageInfo.Text = SafeString(translation.Value.Text);

                // Voice status, default to no voice, change if loc file tells otherwise

                languageInfo.VoiceStatus = EVoiceStatus.NoWave;

                try
                {
                    if (!String.IsNullOrEmpty(translation.Value.VoiceStatus))
                    {
                        languageInfo.VoiceStatus = Enum.Parse<EVoiceStatus>(translation.Value.VoiceStatus, true);
                    }
                }
                catch
                {
                    // Ignore exception and fall back to default
                }
            }
        }

        /// <summary>
        /// Maps null to an empty string so model fields never store null text.
        /// </summary>
        private static string SafeString(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            return value;
        }
    }
}
