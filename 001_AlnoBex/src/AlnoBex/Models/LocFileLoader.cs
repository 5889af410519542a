/*
 * Reads a JSON localisation file into entry descriptors for one loc file view model. The content
 * is deserialized with Newtonsoft.Json, and LoadAssetsFromModel then checks the version, reads or
 * creates the file UUID, registers the file's languages with the project, and builds one
 * EntryDescriptor for each string. IsDirty records whether the loaded data should be rewritten.
 * Entries that fail validation are collected as error messages while the rest still load, and any
 * other exception fails the whole load.
 */
using AsoboMisc;
using AsoboMisc.WpfForms;
using AlnoBex.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Windows;

namespace AlnoBex.Models
{
    public class LocFileLoader
    {
        /// <summary>
        /// Files with a higher version are refused, and files with a lower version load but are
        /// marked dirty.
        /// </summary>
        private const int SupportedFileVersion = 3;

        public bool IsDirty { get; private set; }

        private Guid fileUUID;
        private LocFileViewModel LocFileViewModel;

        private void CreateUUID()
        {
            fileUUID = Guid.NewGuid();
        }

        public Guid FileUUID { get => fileUUID; }
        /// <summary>
        /// Format "B" wraps the hyphenated GUID in braces, and ToUpper makes its hex digits upper
        /// case.
        /// </summary>
        public string FileUUIDString { get => FileUUID.ToString("B").ToUpper(); }

        /// <summary>
        /// Cleared and refilled on each load.
        /// </summary>
        public List<EntryDescriptor> EntryDescriptors = new List<EntryDescriptor>();

        public LocFileLoader(LocFileViewModel locFileViewModel)
        {
            LocFileViewModel = locFileViewModel;
        }

        public IResult LoadFromFilePath(string filePath)
        {
            // Read errors from File.ReadAllText are thrown to the caller rather than returned as
            // an IResult.
            var content = File.ReadAllText(filePath);
            return LoadFromFileContent(content);
        }

        public IResult LoadFromFileContent(string fileContent)
        {
            // Convert to model
            var deserializedModel = JsonConvert.DeserializeObject<KLMShared.LocFile.LocalisationFileRoot>(fileContent);

            // Only LoadAssetsFromModel turns exceptions into failed results, so JSON errors here
            // propagate to the caller.
            return LoadAssetsFromModel(deserializedModel.LocalisationFile);
        }



        IResult LoadAssetsFromModel(KLMShared.LocFile.LocalisationFile model)
        {
            IResult result = Result.Empty;
            List<string> errors = new List<string>();

            try
            {
                IsDirty = false;
                // Resetting state first lets one loader be reused for another file.
                EntryDescriptors.Clear();

                #region Version

                if (model.Version > SupportedFileVersion)
                {
                    var errorStr = $"Could not load file\n,\n file version ({model.Version}) is more recent that the current KLM version ({SupportedFileVersion}).\n You must use a more recent version of KLM";
                    MessageBoxEx.Show("File version is too recent", errorStr);
                    // Fails before the UUID, languages or entries are read, and after telling the
                    // user through a message box.
                    return Result.Failed(errorStr);
                }
                else if (model.Version < SupportedFileVersion)
                {
                    IsDirty = true;
                }
                #endregion

                // TryParse writes straight into fileUUID. On a missing or unparsable value a new
                // GUID replaces it, and the file is marked dirty so the new UUID gets written.
                if (string.IsNullOrEmpty(model.UUID)
                    || !Guid.TryParse(model.UUID, out fileUUID))
                {
                    CreateUUID();
                    IsDirty = true;
                }

                #region Languages

                //Process languages
                if (model.Languages == null)
                {
                    //We'll rewrite them afterward, without bogus spaces
                    IsDirty = true;
                }
                else
                {

                    foreach (var language in model.Languages)
                    {
                        if (string.IsNullOrEmpty(language))
                        {
                            //We'll rewrite them afterward, without bogus spaces
                            IsDirty = true;
                            continue;
                        }
                        else if (LocFileViewModel.Package.Project.AddLanguageIfNecessary(language) == false)
                        {
                            // Stops adding the remaining languages once the project refuses one.
                            // Entries are still loaded after that.
                            break;
                        }
                    }
                }
                #endregion

                #region Entries
                //Process entries
                if (model.Strings != null)
                {
                    foreach (var kv in model.Strings)
                    {
                        try
                        {
                            var modelKey = kv.Key;
                            var stringsVal = kv.Value;

                            var assetDesc = new EntryDescriptor(LocFileViewModel, model.Version, modelKey, stringsVal);

                            if (kv.Value.Tags != null)
                            {
                                // Copies the tags into a new dictionary, so the descriptor does
                                // not share the deserialized one.
                                assetDesc.Tags = new Dictionary<string, string>(kv.Value.Tags);
                            }
                            EntryDescriptors.Add(assetDesc);
                            // One dirty entry makes the whole file dirty.
                            if (assetDesc.IsDirty)
                            {
                                IsDirty = true;
                            }
                        }
                        catch (ValidationException vEx)
                        {
                            // A ValidationException skips only this entry, and the loop goes on
                            // with the next string.
                            errors.Add(vEx.Message);
                        }
                    }
                }
                #endregion

                if (errors.Count > 0)
                {
                    // All validation messages are joined, one per line, into a single failed
                    // result.
                    result = Result.Failed(string.Join(Environment.NewLine, errors));
                }
            }
            catch (Exception ex)
            {
                // Entries added before the exception remain in EntryDescriptors.
                result = Result.Failed(ex);
            }

            // Result.Empty when no error occurred.
            return result;
        }
    }

}
