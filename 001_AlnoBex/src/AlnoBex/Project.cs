/*
 * Loads and holds one localization project. Project settings are deserialized into ProjectData,
 * and packages come either from a package-definition project file or from an older
 * PackageToolConfig include list. The .loc and .locspk files found under each package's
 * asset-group folders and under external localization folders are then loaded. Languages flow from
 * the RegisteredLanguages dictionary into ProjectLanguages and into every entry descriptor. Dirty
 * state comes from the loc files and drives Title, TryClose and Save. InitFromProjectFilename
 * reads ProjectData.ExternalLocalizationFolders, so LoadProjectData must have succeeded first, and
 * it ends by rebuilding AllEntries and starting a 30-second timer.
 */
using AsoboMisc;
using AsoboMisc.Undo;
using AsoboMisc.WPF;
using AlnoBex.Exports;
using AlnoBex.Models;
using AlnoBex.ViewModels;
using AlnoBex.ViewModels.ProjectUserSettings;
using KLMShared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Timers;
using System.Windows;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace AlnoBex
{
    public class Project : AsoboMisc.WpfForms.ViewModel
    {
        /// <summary>
        /// Asset groups whose type is in this set are skipped when scanning for loc files. The
        /// comparer ignores case, so a type stored as "bgl" is excluded as well.
        /// </summary>
        public static readonly HashSet<string> ExcludedAssetGroupTypes = new HashSet<string> (StringComparer.OrdinalIgnoreCase)
            { "ArtProj", "BGL", "SPB", "TexSynthLib" };

        /// <summary>
        /// Stays null until InitPerforceUpdateTimer runs; only the tick handler toggles it
        /// afterwards.
        /// </summary>
        private Timer                                   PerforceUpdateTimer;
        /// <summary>
        /// Keyed by language ISO code. The constructor indexes it with "en-US", so that key must be
        /// present or construction throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, LanguageDescription>  RegisteredLanguages;
        private LanguageDescription                     _SelectedLanguage;
        private UserSettings                            _UserSettings;
        private ProjectData                             _ProjectData;

        /// <summary>
        /// Dispatcher.Invoke runs the undo request on the UI thread and blocks the caller until it
        /// finishes, so background threads may call this and still get the result.
        /// </summary>
        public bool AskForUndoAction (IAction action, bool mergeWithPrevious = false)
        {
            return Application.Current.Dispatcher.Invoke(() => UndoManager.AskFor(action, mergeWithPrevious));
        }

        public UndoManager UndoManager => _UndoManager;

        /// <summary>
        /// Includes the extension, since it uses GetFileName rather than
        /// GetFileNameWithoutExtension.
        /// </summary>
        public string Name { get => Path.GetFileName(ProjectFilePath); }
        public string ProjectFolder
        {
            get; set;
        }
        public string ProjectFilePath
        {
            get; set;
        }

        public bool ForceSyncEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Path.ChangeExtension replaces only the last extension, e.g. "proj\game.locproj" becomes
        /// "proj\game.locProj.user".
        /// </summary>
        public string UserDataFilePath { get => Path.ChangeExtension(ProjectFilePath, "locProj.user"); }
        /// <summary>
        /// Same base path with an ".xml" extension; Save reads this file's last write time into
        /// ProjectData.ProjectPackageRefDate.
        /// </summary>
        public string KittyHawkProjectFilePath { get => Path.ChangeExtension(ProjectFilePath, "xml"); }

        /// <summary>
        /// With Name "game.locproj", a dirty project gives " - game.locproj*" and a clean one gives
        /// " - game.locproj".
        /// </summary>
        public string Title { get => IsDirty ? " - " + Name + "*" : " - " + Name; }

        public ObservableCollection<LanguageDescription> ProjectLanguages
        {
            get => _ProjectLanguages;
            private set => SetProperty(ref _ProjectLanguages, value);
        }

        public LanguageDescription DefaultLanguage
        {
            get;
            set;
        }

        /// <summary>
        /// Appends without checking for duplicates, then pushes the language into every entry
        /// descriptor of every loaded package. Use AddLanguageIfNecessary when the language may
        /// already be present.
        /// </summary>
        public void AddLanguage(LanguageDescription languageDescription)
        {
            ProjectLanguages.Add(languageDescription);

            foreach (PackageViewModel packageViewModel in Packages)
            {
                foreach (EntryDescriptor entryDescriptor in packageViewModel.EntryDescriptors.Values)
                {
                    entryDescriptor.AddLanguage(languageDescription);
                }
            }
        }

        /// <summary>
        /// Returns false only when the ISO code is not registered. It returns true both when the
        /// language is added and when it was already in ProjectLanguages; IsSelected is set only in
        /// the first case.
        /// </summary>
        public bool AddLanguageIfNecessary(string languageIsoName)
        {
            if (!RegisteredLanguages.TryGetValue(languageIsoName, out LanguageDescription languageDescription))
            {
                return false;
            }

            // Contains uses LanguageDescription's own equality, so this compares against the
            // registered instance that was looked up, not a deserialized copy.
            bool                        alreadyInList = ProjectLanguages.Contains(languageDescription);

            if (!alreadyInList)
            {
                AddLanguage(languageDescription);
                RegisteredLanguages[languageIsoName].IsSelected = true;
            }

            return true;
        }

        public ObservableCollection<PackageViewModel>   Packages { get; set; } = new ObservableCollection<PackageViewModel>();

        private UndoManager                                             _UndoManager = new UndoManager(0);
        private ObservableCollection<LanguageDescription>              _ProjectLanguages = new ObservableCollection<LanguageDescription>();

        private bool                                            _IsDirty = false;

        /// <summary>
        /// Both status lists are built once from the enum member names, so they follow the enum
        /// declaration order.
        /// </summary>
        private IEnumerable<string>                      _AllEntryProductionStatuses = new List<string>(Enum.GetNames(typeof(EEntryLocalizationStatus)));
        private IEnumerable<string>                     _AllEntryLocalizationStatuses = new List<string>(Enum.GetNames(typeof(ELanguageLocalizationStatus)));

        private IEnumerable<string>                           _AllRecordingStatuses = new string[] { "RECORDED", "RECORDED AS", "TO DO" };

        /// <summary>
        /// Flat set of every entry across all packages. It uses a reference-equality comparer, so
        /// two distinct descriptors with equal values are both kept.
        /// </summary>
        private ObservableHashSetEx<EntryDescriptor>                          _AllEntries = new ObservableHashSetEx<EntryDescriptor>(new AsoboMisc.ObjectReferenceEqualityComparer<EntryDescriptor>());

        /// <summary>
        /// Nesting depth of batch scopes; RaiseBatchAction only fires BatchAction when this moves
        /// between 0 and 1.
        /// </summary>
        private int                                             _InBatchLevel = 0;

        /// <summary>
        /// Each string is matched as a case-insensitive substring of a package name in
        /// CreatePackageFromPackageFile; any match drops that package.
        /// </summary>
        private List<string>                                    _FilterOutPackages = new List<string>();


        public SpeakersDescriptions             SpeakersDescriptions { get; set; } = new SpeakersDescriptions(); 


        /// <summary>
        /// Construction enters a batch and Dispose leaves it. Wrap it in a using block so every
        /// enter is paired with an exit and _InBatchLevel returns to zero.
        /// </summary>
        public class UndoBatchContext : UndoManager.MergeContext
        {
            private Project                             _Project;

            public UndoBatchContext(Project project)
            {
                _Project = project;
                _Project.RaiseBatchAction(true);
            }

            public override void Dispose()
            {
                _Project.RaiseBatchAction(false);
            }
        }

        /// <summary>
        /// Starts with "en-US" as the default language and marks it selected; LoadProjectData may
        /// later replace it with the project's SourceLanguage.
        /// </summary>
        public Project(Dictionary<string, LanguageDescription> registeredLanguages, bool forceSync)
        {
            ForceSyncEnabled = forceSync;
            RegisteredLanguages = registeredLanguages;

            DefaultLanguage = RegisteredLanguages["en-US"];
            DefaultLanguage.IsSelected = true;
        }

        /// <summary>
        /// DirtyStateChanged fires only when SetProperty reports a real change, so setting the same
        /// value twice raises it once.
        /// </summary>
        public bool IsDirty
        {
            get => _IsDirty;
            set
            {
                if (SetProperty(ref _IsDirty, value))
                {
                    DirtyStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// True if any loc file of any package is dirty; with no packages or no loc files the
        /// project becomes clean.
        /// </summary>
        public void UpdateDirtyState()
        {
            IsDirty = Packages.SelectMany(p => p.LocFiles).Any(l => l.IsDirty);
        }

        public event EventHandler                       DirtyStateChanged;




        public LanguageDescription SelectedLanguage
        {
            get => _SelectedLanguage;
            set
            {
                // SelectedLanguageChanged fires only when the value actually changes, and carries
                // the new language.
                if (SetProperty(ref _SelectedLanguage, value))
                {
                    SelectedLanguageChanged?.Invoke(this, new AsoboMisc.DataEventArgs<LanguageDescription>(SelectedLanguage));
                }
            }
        }

        public event EventHandler<AsoboMisc.DataEventArgs<LanguageDescription>>         SelectedLanguageChanged;

        public event EventHandler<AsoboMisc.DataEventArgs<EntryDescriptor>> EntryDeleted;

        /// <summary>
        /// Lazily enumerates every package's nodes in package order; nothing is evaluated until the
        /// caller iterates.
        /// </summary>
        public IEnumerable<EntryNode> RecursChildNodes()
        {
            return Packages.SelectMany(package => package.RecursChildNodes());
        }

        public IEnumerable<EntryDescriptor> RecursChildEntries()
        {
            return RecursChildNodes().SelectMany(childNode => childNode.Entries);
        }

        public IEnumerable<string> AllEntryProductionStatuses { get => _AllEntryProductionStatuses; }
        public IEnumerable<string> AllEntryLocalizationStatuses { get => _AllEntryLocalizationStatuses; }
        public IEnumerable<string> AllRecordingStatuses { get => _AllRecordingStatuses; }

        /// <summary>
        /// Returns null for a string that is not a GUID or for an id found in no package. When
        /// several packages hold the same GUID, the first package in Packages wins.
        /// </summary>
        public EntryDescriptor GetEntryDescriptorFromId(string entryUUID)
        {
            if (Guid.TryParse(entryUUID, out Guid desiredGuid))
            {
                foreach (PackageViewModel packageViewModel in Packages)
                {
                    if (packageViewModel.EntryDescriptorsByUUID.TryGetValue(desiredGuid, out EntryDescriptor entryDescriptor))
                    {
                        return entryDescriptor;
                    }
                }
            }

            return null;
        }

        public event EventHandler<(string, int)>                    StatusUpdated;


        /// <summary>
        /// Reads ProjectFilePath as UTF-8 XML into ProjectData and reconciles its languages with
        /// RegisteredLanguages. Any failure is shown in a message box and yields false, including
        /// the exception path.
        /// </summary>
        public bool LoadProjectData()
        {
            try
            {
                if (!File.Exists(ProjectFilePath))
                {
                    MessageBoxEx.Show("Error", "file load error", "Failed to load Project file " + ProjectFilePath, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ProjectData));

                using (StreamReader sr = new StreamReader(ProjectFilePath, Encoding.UTF8))
                {
                    ProjectData = xmlSerializer.Deserialize(sr) as ProjectData;
                }

                bool success = true;

                // The loop does not stop at the first bad language, so every mismatch is reported
                // before the method returns false. Valid languages are still added along the way.
                foreach (LanguageDescription languageDescription in ProjectData.AvailableLanguages)
                {
                    // A language is valid only when its ISO code is registered and the registered
                    // entry has the same Name. For example, IsoCode "fr-FR" with a different
                    // display name fails the second check.
                    if (!RegisteredLanguages.TryGetValue(languageDescription.IsoCode, out LanguageDescription languageDescriptionFromIso))
                    {
                        MessageBoxEx.Show("Error", "file load error", "Invalid Language description " + languageDescription.Name + " | " + languageDescription.IsoCode, MessageBoxButton.OK, MessageBoxImage.Error);
                        success = false;
                    }
                    else if(languageDescriptionFromIso.Name != languageDescription.Name)
                    {
                        MessageBoxEx.Show("Error", "file load error", "Invalid Language description " + languageDescription.Name + " | " + languageDescription.IsoCode, MessageBoxButton.OK, MessageBoxImage.Error);
                        success = false;
                    }

                    // Marks the deserialized instance selected. AddLanguageIfNecessary then adds
                    // and selects the registered instance for the same code, which is a separate
                    // object.
                    languageDescription.IsSelected = true;
                    AddLanguageIfNecessary(languageDescription.IsoCode);
                }

                // With no SourceLanguage in the file, the constructor's default language is
                // written back into ProjectData, so later saves carry a source language.
                if (ProjectData.SourceLanguage != null)
                {
                    ProjectData.SourceLanguage.IsSelected = true;
                    DefaultLanguage = ProjectData.SourceLanguage;
                }
                else
                {
                    DefaultLanguage.IsSelected = true;
                    ProjectData.SourceLanguage = DefaultLanguage;
                }

                if (!success)
                    return false;
            }
            catch (Exception)
            {
                MessageBoxEx.Show("Error", "file load error", "Failed to load Project file " + ProjectFilePath, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns null when ProjectData or its tag list is null or when no tag has exactly this
        /// name; the comparison is case-sensitive.
        /// </summary>
        public TagDescription GetTagDescription(string tagName)
        {
            return ProjectData?.TagDescriptions?.FirstOrDefault(td => td.Name == tagName);
        }

        /// <summary>
        /// A missing tag is created as a Text tag and appended to ProjectData.TagDescriptions. That
        /// list must be non-null here, unlike in GetTagDescription.
        /// </summary>
        public TagDescription GetOrCreateTagDescription(string tagName)
        {
            TagDescription tagDescription = GetTagDescription(tagName);

            if (tagDescription == null)
            {
                tagDescription = new TagDescription() { Name = tagName, TagType = ETagType.Text };
                ProjectData.TagDescriptions.Add(tagDescription);
            }

            return tagDescription;
        }
        /// <summary>
        /// When the settings file cannot be loaded, defaults are created, the connection is marked
        /// offline and the file is written at once, so the next start finds it. The method returns
        /// true on every path.
        /// </summary>
        public bool LoadUserSettings(string userDataFilePath, SetupData _SetupData)
        {
            if (!UserSettings.LoadFromFile(userDataFilePath, ref _UserSettings))
            {
                if (UserSettings == null)
                {
                    UserSettings = new UserSettings();
                }
                if (UserSettings.UserConnectionData == null)
                {
                    UserSettings.UserConnectionData = new UserConnectionData();
                }
                UserConnectionData.PerforceData.IsOffline = true;
                SerializeUserSettings();
            }

            if (string.IsNullOrEmpty(UserName))
            {
                // The user-name dialog is shown only when Environment.UserName is null; an empty
                // name is kept as is.
                UserName = Environment.UserName ?? RequestUserName();
            }

            return true;
        }

        public string UserName {  get; set; }

        /// <summary>
        /// Modal prompt whose Ok button is enabled only while the field holds non-whitespace text;
        /// the entry is returned trimmed.
        /// </summary>
        private string RequestUserName()
        {
            AsoboMisc.WpfForms.GenericForm form = new AsoboMisc.WpfForms.GenericForm("Enter User Name", "Enter a valid User Name", "The current system user name is empty (??). Please enter a valid user name");
            AsoboMisc.WpfForms.Fields.StringField accountNameField = new AsoboMisc.WpfForms.Fields.StringField("User Name");
            AsoboMisc.WpfForms.FormSimpleCommand OkCommand = new AsoboMisc.WpfForms.FormSimpleCommand { Text = "Ok", IsDefault = true };
            accountNameField.OnValidateName = s =>
            {
                string validationMessage = string.IsNullOrWhiteSpace(s) ? "User Name cannot be empty" : string.Empty;
                OkCommand.IsEnabled = string.IsNullOrEmpty(validationMessage);
                return validationMessage;
            };
            form.AddField(accountNameField);
            form.AddValidationCommand(OkCommand);
            form.ShowDialog();

            return accountNameField.Text.Trim();
        }

        /// <summary>
        /// Shows the settings dialog, then brings every entry in line with each registered
        /// language's IsSelected flag: selected languages are added and unselected ones removed.
        /// Only entries that actually changed are marked dirty, since AddLanguage returns non-null
        /// and RemoveLanguage returns true only on a change.
        /// </summary>
        public bool UserEditRequested(SetupData _SetupData)
        {
            ProjectUserSettingsDlg userSettingsForm = new ProjectUserSettingsDlg(this, _SetupData);
            bool? dialogResult = userSettingsForm.ShowDialog();
            if (dialogResult == true)
            {
                foreach (KeyValuePair<string, LanguageDescription> keyValue in RegisteredLanguages)
                {
                    if (keyValue.Value.IsSelected)
                    {
                        foreach (PackageViewModel packageViewModel in Packages)
                        {
                            foreach (EntryDescriptor entryDescriptor in packageViewModel.EntryDescriptors.Values)
                            {
                                if (entryDescriptor.AddLanguage(keyValue.Value) != null)
                                    entryDescriptor.SetDirty(true);
                            }
                        }
                    }
                    else
                    {
                        foreach (PackageViewModel packageViewModel in Packages)
                        {
                            foreach (EntryDescriptor entryDescriptor in packageViewModel.EntryDescriptors.Values)
                            {
                                if (entryDescriptor.RemoveLanguage(keyValue.Value))
                                    entryDescriptor.SetDirty(true);
                            }
                        }
                    }
                }
            }

            return dialogResult == true;
        }

        /// <summary>
        /// Dereferences UserSettings, so it throws until LoadUserSettings or the setter has
        /// provided one.
        /// </summary>
        public UserConnectionData UserConnectionData { get => UserSettings.UserConnectionData; }
        public UserSettings UserSettings
        {
            get => _UserSettings;
            set => _UserSettings = value;
        }

        public ProjectData ProjectData
        {
            get => _ProjectData;
            private set => _ProjectData = value;
        }

        public bool DeleteEntries(IEnumerable<string> _lEntryIDs)
        {
            return true;
        }
        public event EventHandler                   TagsUpdated;

        public event EventHandler<AsoboMisc.DataEventArgs<bool>>                BatchAction;

        /// <summary>
        /// The private setter goes through SetProperty so bindings are notified if the whole set is
        /// replaced.
        /// </summary>
        public ObservableHashSetEx<EntryDescriptor> AllEntries { get => _AllEntries; private set => SetProperty(ref _AllEntries, value); }

        public void RaiseTagsUpdated()
        {
            TagsUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Counts nested batches. For example, enter, enter, exit, exit fires BatchAction(true) on
        /// the first call and BatchAction(false) on the last, with nothing in between. An unmatched
        /// exit drives the level negative, and later enters then no longer reach 1.
        /// </summary>
        public void RaiseBatchAction(bool inBatch)
        {
            if (inBatch)
            {
                _InBatchLevel++;
                if (_InBatchLevel == 1)
                {
                    InBatchAction = inBatch;
                    BatchAction?.Invoke(this, new AsoboMisc.DataEventArgs<bool>(inBatch));
                }
            }
            else
            {
                _InBatchLevel--;
                if (_InBatchLevel == 0)
                {
                    InBatchAction = inBatch;
                    BatchAction?.Invoke(this, new AsoboMisc.DataEventArgs<bool>(inBatch));
                }
            }
        }

        /// <summary>
        /// Mirrors whether _InBatchLevel is above zero; it is updated just before BatchAction is
        /// raised.
        /// </summary>
        public bool InBatchAction { get; private set; }

        /// <summary>
        /// These four methods keep AllEntries in step with entries created or deleted in packages
        /// after the initial load.
        /// </summary>
        public void EntryRemoved(EntryDescriptor entryDescriptor)
        {
            AllEntries.Remove(entryDescriptor);
        }
        public void EntriesRemoved(IEnumerable<EntryDescriptor> entryDescriptors)
        {
            AllEntries.RemoveRange(entryDescriptors);
        }

        public void EntryAdded(EntryDescriptor entryDescriptor)
        {
            AllEntries.Add(entryDescriptor);
        }

        public void EntriesAdded(IEnumerable<EntryDescriptor> entryDescriptors)
        {
            AllEntries.AddRange(entryDescriptors);
        }

        /// <summary>
        /// Builds packages from the project file, loads their loc files and external packages,
        /// rebuilds AllEntries and starts the refresh timer. Each failure sends a telemetry event
        /// and returns false; exceptions are caught and reported the same way.
        /// </summary>
        public bool InitFromProjectFilename(string projectFilename)
        {
            if (!File.Exists(projectFilename))
            {
                Shared.LightTelemetryClient.SendEvent("InitFromProjectFilename::ProjectFileNotFound", null);
                return false;
            }

            try
            {
                // This format combines asset paths with ProjectFolder, which this branch does not
                // set, so ProjectFolder must be assigned before calling. Packages whose definition
                // fails to load are skipped and do not stop the load.
                if (Package.TryReadFsProject(projectFilename, out FsProject fsProject))
                {
                    foreach (string packageDefinitionFilePath in fsProject.PackageDefinitionFilePathList)
                    {
                        CreatePackageFromPackageFile(packageDefinitionFilePath);
                    }
                }
                else
                {
                    // this is the old project description, based on PackageToolConfig.xml
                    string includeFilesFolder = Path.GetDirectoryName(projectFilename);
                    ProjectFolder = includeFilesFolder;
                    XElement                    projectFileXml = XElement.Load(projectFilename);

                    if (!projectFileXml.Name.LocalName.Equals("PackageToolConfig"))
                    {
                        Shared.LightTelemetryClient.SendEvent("InitFromProjectFilename::PackageToolConfigNotFound", null);
                        return false;
                    }
                    // A missing Includes element leaves includeList null; the foreach then throws,
                    // and the catch below reports it and returns false.
                    var includeList = projectFileXml.Element("Includes")?.Elements("Include");
                    foreach (XElement includeElt in includeList)
                    {
                        string includeRelative = includeElt.Value;
                        string includeFilePath = Path.Combine(includeFilesFolder, includeRelative);

                        // One include file that does not exist aborts the whole load, although
                        // packages already added stay in Packages.
                        if (!CreatePackagesFromPackagesFile_Deprecated(includeFilePath))
                        {
                            Shared.LightTelemetryClient.SendEvent("InitFromProjectFilename::CreatePackagesFromPackagesFile_Deprecated", null);
                            return false;
                        }
                    }

                }

                if (!FindAndLoadLocFilesInPackages())
                {
                    Shared.LightTelemetryClient.SendEvent("InitFromProjectFilename::FindAndLoadLocFilesInPackages", null);
                    return false;
                }

                if (!FindAndLoadExternalLocFilesAndPackages())
                {
                    Shared.LightTelemetryClient.SendEvent("InitFromProjectFilename::FindAndLoadExternalLocFilesAndPackages", null);
                    return false;
                }

                // Runs after both loaders, so AllEntries covers internal and external packages.
                UpdateAllEntriesList();

                InitPerforceUpdateTimer();

                return true;
            }
            catch (Exception ex)
            {
                Shared.LightTelemetryClient.SendEvent("InitFromProjectFilename::Exception", Shared.LightTelemetryClient.ExceptionToEventData(ex));
                return false;
            }

        }

        /// <summary>
        /// ReplaceRange swaps the whole content at once. EmptyIfNull guards the enumerable, so an
        /// empty project clears the set.
        /// </summary>
        private void UpdateAllEntriesList()
        {
            IEnumerable<EntryDescriptor> allEntryDescriptors = Packages.SelectMany(package => package.RecursChildEntries()).EmptyIfNull();
            AllEntries.ReplaceRange(allEntryDescriptors);
        }

        /// <summary>
        /// Creates a new timer each time it is called; 30000 ms gives one tick every 30 seconds.
        /// </summary>
        public bool InitPerforceUpdateTimer()
        {
            PerforceUpdateTimer = new Timer();

            PerforceUpdateTimer.Elapsed += new ElapsedEventHandler((s, e) => OnPerforceUpdateTimer(s, e));
            PerforceUpdateTimer.Interval = 30000;
            PerforceUpdateTimer.Enabled = true;

            return true;
        }

        /// <summary>
        /// System.Timers raises Elapsed on a pool thread. The timer is disabled while Invoke blocks
        /// on the UI thread at ContextIdle priority, so ticks cannot pile up behind a busy UI, and
        /// it is enabled again afterwards.
        /// </summary>
        private void OnPerforceUpdateTimer(object source, ElapsedEventArgs e)
        {
            PerforceUpdateTimer.Enabled = false;

            Application.Current.Dispatcher.Invoke(
                new Action(() => UpdateAllFileStates()),
                System.Windows.Threading.DispatcherPriority.ContextIdle);
            
            PerforceUpdateTimer.Enabled = true;
        }

        private void UpdateAllFileStates()
        {

        }

        /// <summary>
        /// Scans every non-excluded asset-group folder of every package, recursively. A folder that
        /// does not exist is skipped but still counted for progress.
        /// </summary>
        private bool FindAndLoadLocFilesInPackages()
        {
            UiServices.SetBusyState();

            // Total across all packages, so progress spans the whole scan. For example, 4 groups
            // give 25, 50, 75 and 100 percent.
            int                         totalPackageGroupCount = Packages.Sum(p => p.AssetGroups.Count);
            int                         processedGroupCount = 0;
            int                         progressPercent = 0;

            // Shared across packages, so a file reachable from two packages' folders is registered
            // only with the first package that finds it.
            HashSet<string>             locFilePathSet = new HashSet<string>();

            foreach (PackageViewModel packageViewModel in Packages)
            {
                var                     scannedGroupFolders = packageViewModel.AssetGroups.Where(kvp => !ExcludedAssetGroupTypes.Contains(kvp.Value)).Select(kvp => kvp.Key);

                foreach (string folderPath in scannedGroupFolders)
                {
                    string fullFolderPath = Path.Combine(ProjectFolder, folderPath);

                    if (Directory.Exists(fullFolderPath))
                    {
                        // "*.loc*" also matches longer extensions; the switch below keeps only
                        // exact ".loc" and ".locspk". The comparison is case-sensitive, so ".LOC"
                        // falls to default and is skipped.
                        foreach (string file in Directory.EnumerateFiles(fullFolderPath, "*.loc*", SearchOption.AllDirectories))
                        {
                            string                  cleanFilename = Path.GetFileNameWithoutExtension(file);
                            var                     ext = Path.GetExtension(file); 

                            switch (ext) 
                            { 
                                default: 
                                    continue; 
                                             
                                case ".loc":
                                    if (!locFilePathSet.Contains(file))
                                    {
                                        locFilePathSet.Add(file);
                                        packageViewModel.LocFiles.Add(new LocFileViewModel(packageViewModel, cleanFilename, file));
                                    }
                                    continue;
                                case ".locspk":

                                    if (!locFilePathSet.Contains(file))
                                    {
                                        locFilePathSet.Add(file);
                                        packageViewModel.AddSpeakerDefinitions(file);
                                    }
                                    continue;
                            }
                        }
                    }

                    processedGroupCount++;
                    progressPercent = processedGroupCount * 100 / totalPackageGroupCount;
                    StatusUpdated?.Invoke(this, ("parsing " + folderPath, progressPercent));
                }


                // Loc files are loaded only after all of this package's folders have been scanned,
                // so every file of the package is in LocFiles first.
                foreach (LocFileViewModel loc in packageViewModel.LocFiles)
                {
                    loc.LoadAndRegisterAssets();
                }
            }

            // Resets the status display once scanning is done.
            StatusUpdated?.Invoke(this, ("", 0));

            return true;
        }

        /// <summary>
        /// Treats each immediate subfolder of each existing external localization folder as its own
        /// package. A subfolder is used only when it contains a loc file named after it.
        /// </summary>
        private bool FindAndLoadExternalLocFilesAndPackages()
        {
            UiServices.SetBusyState();

            List<string>                locFolders = ProjectData.ExternalLocalizationFolders
                                                    .Select(relativeExternalLocalizationFolder => { return Path.Combine(ProjectFolder, relativeExternalLocalizationFolder); })
                                                    .Where(externalLocalizationFolder => Directory.Exists(externalLocalizationFolder))
                                                    .SelectMany(folder => Directory.EnumerateDirectories(folder))
                                                    .ToList();

            int                         processedGroupCount = 0;
            int                         progressPercent = 0;

            foreach (string folder in locFolders)
            {
                string                  cleanPackageName = Path.GetFileNameWithoutExtension(folder);
                // For folder "Ext\Foo" this gives "Foo.loc" and then "Ext\Foo\Foo.loc". A folder
                // named "Foo.bar" loses ".bar" through GetFileNameWithoutExtension.
                string                  locFilename = Path.ChangeExtension(cleanPackageName, ".loc");
                string                  locFilePath = Path.Combine(folder, locFilename);

                if (!File.Exists(locFilePath))
                {
                    continue;
                }

                // Computed before the increment, and the count rises only for folders that have a
                // loc file, while the divisor counts all folders. With 10 folders, the third one
                // loaded shows 20 percent.
                progressPercent = processedGroupCount * 100 / locFolders.Count;
                StatusUpdated?.Invoke(this, ("parsing " + locFilename, progressPercent));

                PackageViewModel        packageViewModel = new PackageViewModel(this, cleanPackageName) { ExternalPackage = true } ;
                {
                    string fullFolderPath = folder;
                    // Strips ProjectFolder and one separator, e.g. "C:\p" and "C:\p\Ext\Foo" give
                    // "Ext\Foo". This relies on the folder having been built by
                    // Path.Combine(ProjectFolder, ...) above.
                    string relativeFolderPath = fullFolderPath.Substring(ProjectFolder.Length + 1);
                    // The group type "None" is not in ExcludedAssetGroupTypes, so this group would
                    // be scanned if FindAndLoadLocFilesInPackages ran again.
                    packageViewModel.AssetGroups.Add(relativeFolderPath, "None");
                }
                Packages.Add(packageViewModel);

                packageViewModel.LocFiles.Add(new LocFileViewModel(packageViewModel, cleanPackageName, locFilePath));

                foreach (LocFileViewModel loc in packageViewModel.LocFiles)
                {
                    loc.LoadAndRegisterAssets();
                }

                processedGroupCount++;
            }

            StatusUpdated?.Invoke(this, ("", 0));

            return true;
        }

        public void ImportXmlFile()
        {

        }

        /// <summary>
        /// Reads the older include format: AssetPackage elements with a Name attribute, each
        /// holding AssetGroups/AssetGroup elements with Type and AssetDir. A missing attribute or
        /// element throws, and the caller's catch handles it.
        /// </summary>
        private bool CreatePackagesFromPackagesFile_Deprecated(string includeFilePath)
        {
            if (File.Exists(includeFilePath))
            {
                string                  includeFileFolderPath = Path.GetDirectoryName(includeFilePath);
                XElement                includeXml = XElement.Load(includeFilePath);
                var                     packageList = includeXml.Elements("AssetPackage");

                foreach (XElement packageElt in packageList)
                {
                    string              packageName = packageElt.Attribute("Name").Value;

                    PackageViewModel    packageViewModel = new PackageViewModel(this, packageName);
                    Packages.Add(packageViewModel);

                    var                 assetGroups = packageElt.Element("AssetGroups").Elements("AssetGroup");

                    foreach (var group in assetGroups)
                    {
                        string          groupType = group.Element("Type").Value;

                        string          groupFolderRelativePath = group.Element("AssetDir").Value;
                        string          fullFolderPath          = Path.Combine(ProjectFolder, groupFolderRelativePath);

                        // Groups whose folder is missing are reported and left out, but their
                        // package is still added.
                        if (Directory.Exists(fullFolderPath))
                        {
                            packageViewModel.AssetGroups.Add(groupFolderRelativePath, groupType);
                        }
                        else
                        {
                            MessageBoxEx.Show("Asset Dir Error", "Asset Directory does not exist", $"Asset Directory {groupFolderRelativePath} referenced by package {packageName} does not exist and will be ignored", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }

                return true;
            }

            // False only when the include file itself does not exist.
            return false;
        }

        /// <summary>
        /// Adds one package from its definition file and keeps only asset groups whose folders
        /// exist, skipping missing ones silently. Returns false when the definition cannot be read
        /// or the name matches a filter.
        /// </summary>
        private bool CreatePackageFromPackageFile(string packageFilePath)
        {
            if (!Package.TryReadPackageDefinition(packageFilePath, out PackageDefinition packageDefinition))
            {
                MessageBoxEx.Show("Error loading package definition", "Fail to load package definition file", "Package definition " + packageFilePath + " does not exist, or does not contain valid localization asset group. Please fix!", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            // Case-insensitive substring test; with filter "test", a package named "MyTestPack" is
            // dropped.
            bool filterOutCondition = _FilterOutPackages.Any(filter => !(packageDefinition.PackageName.IndexOf(filter, 0, StringComparison.OrdinalIgnoreCase) == -1));
            if (filterOutCondition)
            {
                return false;
            }

            {
                PackageViewModel    packageViewModel = new PackageViewModel(this, packageDefinition.PackageName);
                Packages.Add(packageViewModel);

                foreach (var group in packageDefinition.AssetGroups)
                {
                    string          fullFolderPath = Path.Combine(ProjectFolder, group.AssetDirRelativePath);

                    if (Directory.Exists(fullFolderPath))
                    {
                        packageViewModel.AssetGroups.Add(group.AssetDirRelativePath, group.AssetGroupTypeName);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Overwrites the user file in UTF-8 with the current UserSettings; the append argument
        /// false truncates any existing content.
        /// </summary>
        public void SerializeUserSettings()
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(UserSettings));

            using (StreamWriter filestream = new StreamWriter(UserDataFilePath, false, Encoding.UTF8))
            {
                xmlSerializer.Serialize(filestream, UserSettings);
            }
        }

        public bool SerializeProjectConfig()
        {
            // Reports a missing project file before returning.
            if (!File.Exists(ProjectFilePath))
            {
                MessageBoxEx.Show("", "Missing project file " + ProjectFilePath);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Writes only dirty loc files. It stops at the first file whose PerforceCheckBeforeSave
        /// returns false and returns false; files written before that stay written.
        /// </summary>
        private bool SaveLocFiles()
        {
            foreach (PackageViewModel package in Packages)
            {
                foreach (LocFileViewModel locFile in package.LocFiles)
                {
                    if (locFile.IsDirty)
                    {
                        if(!locFile.PerforceCheckBeforeSave())
                        {
                            return false;
                        }
                        locFile.WriteAssets();
                    }
                }
            }

            return true;
        }



        /// <summary>
        /// Returns whether the project may close. Cancel refuses, No closes without saving, and Yes
        /// saves and allows closing only if the project is no longer dirty afterwards. A clean
        /// project closes without a prompt.
        /// </summary>
        public bool TryClose()
        {
            bool                        retValue = true; // close allowed

            if (IsDirty)
            {
                MessageBoxResult        result = MessageBoxEx.Show("Save Files", "Do you want to save files before closing?", "", MessageBoxButton.YesNoCancel);

                if (result == MessageBoxResult.Cancel)
                {
                    retValue = false;
                }
                else if (result == MessageBoxResult.Yes)
                {
                    SaveLocFiles();
                    retValue = !IsDirty;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Each of these three methods builds a fresh importer bound to this project, so no
        /// importer state carries over between calls.
        /// </summary>
        public void ParseAssets(bool includeSourceCodeScan = false)
        {
            AssetImporter assetImporter = new AssetImporter(this);
            assetImporter.ImportForAllPackages(includeSourceCodeScan);
        }

        public void ConvertALMStrings(bool includeSourceCodeScan = false)
        {
            AssetImporter assetImporter = new AssetImporter(this);
            assetImporter.ConvertALMStrings(includeSourceCodeScan);
        }

        public void ParseLanguageDll() 
        {
            LanguageDllImporter languageDllImporter = new LanguageDllImporter(this);
            languageDllImporter.ParseLanguageDll();
        }

        /// <summary>
        /// Modal picker returning the chosen loc file, or null when no package has loc files or the
        /// user cancels. A basePackage passed in must have at least one loc file, since the initial
        /// selection calls First().
        /// </summary>
        public LocFileViewModel SelectALocalizationFile(PackageViewModel basePackage, LocFileViewModel defaultLocFile = null)
        {
            AsoboMisc.WpfForms.GenericForm              formLocfileSelection = new AsoboMisc.WpfForms.GenericForm("Localization File Selection", "Select a Localization File", "");
            AsoboMisc.WpfForms.Fields.UniqueChoiceField packagesField = new AsoboMisc.WpfForms.Fields.UniqueChoiceField("Package");
            // Only packages with at least one loc file are offered, so switching packages always
            // yields a non-empty list for the First() call below.
            foreach (PackageViewModel packageVM in Packages.Where(p => p.LocFiles.Any()))
            {
                packagesField.AvailableChoices.Add(packageVM);
            }
            if (packagesField.AvailableChoices.Count() == 0)
                return null;
            packagesField.DisplayMemberPath = "Name";
            if (basePackage == null)
            {
                basePackage = packagesField.AvailableChoices.First() as PackageViewModel;
            }
            packagesField.SelectedChoice = basePackage;

            formLocfileSelection.AddField(packagesField);

            AsoboMisc.WpfForms.Fields.UniqueChoiceField locFilesField = new AsoboMisc.WpfForms.Fields.UniqueChoiceField("Localization File"); ;
            foreach (LocFileViewModel locFile in basePackage.LocFiles)
            {
                locFilesField.AvailableChoices.Add(locFile);
            }
            locFilesField.DisplayMemberPath = "Name";
            if (defaultLocFile != null && basePackage.LocFiles.Contains(defaultLocFile))
            {
                locFilesField.SelectedChoice = defaultLocFile;
            }
            else
            {
                locFilesField.SelectedChoice = locFilesField.AvailableChoices.First();
            }

            formLocfileSelection.AddField(locFilesField);

            // Attached after the initial selections are set, so only later user changes refill the
            // loc-file list and select its first item.
            packagesField.SelectedChoiceChanged += (s, e) =>
                {
                    locFilesField.AvailableChoices.Clear();
                    (packagesField.SelectedChoice as PackageViewModel).LocFiles.ForEach(locFile => locFilesField.AvailableChoices.Add(locFile));
                    locFilesField.SelectedChoice = locFilesField.AvailableChoices.First();
                };

            formLocfileSelection.AddValidationCommand(new AsoboMisc.WpfForms.FormSimpleCommand { Text = "Ok", IsDefault = true });
            formLocfileSelection.AddValidationCommand(new AsoboMisc.WpfForms.FormSimpleCommand { Text = "Cancel", IsCancel = true });

            bool canceled = formLocfileSelection.ShowDialog().Canceled;
            if (!canceled)
            {
                return locFilesField.SelectedChoice as LocFileViewModel;
            }

            return null;

        }


        private void PackagesField_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Records the last write time of the xml file into ProjectData before serializing when the
        /// project is dirty. Loc files are saved whether or not the project itself was dirty.
        /// </summary>
        internal void Save()
        {
            if (IsDirty)
            {
                ProjectData.ProjectPackageRefDate = File.GetLastWriteTime(KittyHawkProjectFilePath);
                SerializeProjectConfig();
                IsDirty = false;
            }
            SaveLocFiles();
        }
    }


}
