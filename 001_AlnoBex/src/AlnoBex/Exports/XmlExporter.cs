/*
 * Writes project entries out as XML string tables: either one file the user picks, or a folder
 * tree split by package, by the first name field and, optionally, by language. Each public entry
 * point first shows dialogs to pick the destination and stores it in a field. It then runs the
 * matching worker method inside a ProgressView, which passes the entry list as the worker
 * argument. CreateEntryElement turns each entry into a String element, with the name as _locID and
 * a comment holding the UUID plus tags in braces. The folder export records files over 400000
 * bytes in WarningSizeList and reports them after the progress dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml.Linq;
using AsoboMisc;
using AsoboMisc.WpfForms;
using Microsoft.Win32;
using AlnoBex.Models;
using AlnoBex.Views;
using AlnoBex.ViewModels;

using Ookii.Dialogs.Wpf;
using System.IO;
using System.Web;
using System.ComponentModel.Design;
using System.Windows.Shell;

namespace AlnoBex.Exports
{
    public class XmlExporter
	{
		/// <summary>
		/// Set by RequestSaveFilename and read by ExportToXml on the worker, so Export asks for it
		/// before the progress view starts.
		/// </summary>
		private string _SaveFileName;
		/// <summary>
		/// Set by RequestSaveFolder and used as the root of the folder export.
		/// </summary>
		private string _SaveFolder;
		const string CommentFormatString = "_locComment_text='<Cmt Name=\"Dev\"><![CDATA[{0}]]></Cmt>";
        private ProgressView _ProgressView;
		private Project Project { get; set; }

		/// <summary>
		/// Holds the paths of oversized files, separated by newlines. It is reset at the start of
		/// each folder export and read by ExportAllEntries once the progress dialog has returned.
		/// </summary>
		private string WarningSizeList = "";

		public XmlExporter(Project project)
		{
			Project = project;
		}

		/// <summary>
		/// Returns false if the user cancels, and the previous folder is kept.
		/// </summary>
		public bool RequestSaveFolder()
		{
			VistaFolderBrowserDialog folderDialog = new VistaFolderBrowserDialog();
			if (folderDialog.ShowDialog() != true)
				return false;

			_SaveFolder = folderDialog.SelectedPath;
			return true;
		}

        public bool RequestSaveFilename()
        {
			bool success = false;
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.FileName = "XmlExport.xml";
			saveFileDialog.DefaultExt = ".xml";
			saveFileDialog.Filter = "Xml file (.xml)|*.xml";
			saveFileDialog.Title = "Select the Xml filename for export";
			success = (saveFileDialog.ShowDialog() == true);

			if (success)
			{
				_SaveFileName = saveFileDialog.FileName;
			}
			return success;
        }

        /// <summary>
        /// A null argument exports every project entry. If the file dialog is cancelled, nothing is
        /// written.
        /// </summary>
        public void Export(IEnumerable<EntryDescriptor> nodesToExport = null)
		{
			if (RequestSaveFilename())
			{
                // The entry list given here comes back to the worker as DoWorkEventArgs.Argument.
                _ProgressView = new ProgressView(
					(BackgroundWorker s, DoWorkEventArgs e) => this.ExportToXml(s, e),
					nodesToExport ?? Project.AllEntries, "Exporting Assets", "Exporting Assets to XML File");

                _ProgressView.ShowDialog();

            }			
		}

        /// <summary>
        /// Asks for the export mode first and the destination folder second; cancelling either
        /// dialog exports nothing. The lambda captures the dialog, so the chosen mode reaches the
        /// worker as the only-default-language flag.
        /// </summary>
        public void ExportAllEntries(IEnumerable<EntryDescriptor> nodesToExport = null)
        {
			var GetTypeExportDlg = new ChooseXmlExportMethod();
			if(GetTypeExportDlg.ShowDialog() == true)
			{
				if (RequestSaveFolder())
				{
					_ProgressView = new ProgressView(
						(BackgroundWorker s, DoWorkEventArgs e) => this.ExportAllEntriesToXml(s, e, GetTypeExportDlg.ExportOnlyDefaultLanguage),
						nodesToExport ?? Project.AllEntries, "Exporting Assets", "Exporting Assets to XML File");

					_ProgressView.ShowDialog();

					// ShowDialog blocks until the worker has finished, so the list is complete by
					// this point.
					if (!string.IsNullOrEmpty(WarningSizeList))
					{
						ReportForm ownRep = new ReportForm("Information", "Export size file too big", "Theses files are bigger than 400kb");
						ownRep.AddMessage(WarningSizeList);
						ownRep.AddValidationCommand(new FormSimpleCommand() { Text = "Ok" , IsDefault = true});
						ownRep.ShowDialog();
					}

				}
			}
        }

				

		/// <summary>
		/// Returns null when neither the requested language nor the project default has non-empty
		/// text. XElement.Add ignores null, so such entries are left out of the table.
		/// </summary>
		private XElement CreateEntryElement(EntryDescriptor EntryDescriptor, LanguageDescription _LanguageToExport)
		{
			XElement stringElement = null;
						

			XAttribute nameAttribute = new XAttribute("_locID", EntryDescriptor.Name);
			
			// Build incapsulated comments
            List<string> ListTags = new List<string>();

			// Add entry comment
			if (!string.IsNullOrEmpty(EntryDescriptor.Comment))           
				ListTags.Add("Comment=\"" + EntryDescriptor.Comment + "\"");
			
			// Add locked status
			bool bEntryIsLocked = false;
            string TagValue;
			// The Locked tag is added only when the value converts to true; Convert.ToBoolean
			// accepts "true" or "false" in any case.
			if (EntryDescriptor.Tags.TryGetValue("Locked", out TagValue))
			{
				bEntryIsLocked = Convert.ToBoolean(TagValue);
				if (bEntryIsLocked)
				{
					ListTags.Add("Locked");
				}
			}

			// Add TextVersion
			if (EntryDescriptor.TextVersionInfo != 0)
			{
				ListTags.Add($"TextVersion={EntryDescriptor.TextVersionInfo}");
			}			

			// Add MaxLength
			if (EntryDescriptor.Tags.TryGetValue("MaxLength", out TagValue))
			{
				ListTags.Add("MaxLength=" + TagValue);
			}

			// Example: comment Title, locked, version 3 and MaxLength 20 give
			// {Comment="Title"}{Locked}{TextVersion=3}{MaxLength=20}.
			string InCommentTags = string.Concat(ListTags.Select(tag => "{" + tag + "}"));

			var entryUuid = EntryDescriptor.UUID.ToString();
				
			// The UUID comes first, right after "[CDATA[". The importer's regex reads the UUID
			// from that position and skips the brace groups that follow.
			string fullCDataComment = "_locComment_text='<Cmt Name=\"Dev\"><![CDATA[" + entryUuid + InCommentTags + "]]></Cmt>'";

			EntryLanguageInfo EntryLanguageInfo;

			// Use the requested language, fall back to the default language
			bool bTextHasBeenFound = EntryDescriptor.Languages.TryGetValue(_LanguageToExport, out EntryLanguageInfo);
			if (!bTextHasBeenFound)
				bTextHasBeenFound = EntryDescriptor.Languages.TryGetValue(EntryDescriptor.Project.DefaultLanguage, out EntryLanguageInfo);
			
			if (bTextHasBeenFound && !string.IsNullOrEmpty(EntryLanguageInfo.Text))
            {


                // Line breaks become literal backslash sequences so each text stays on one line;
                // the importer turns them back into real breaks.
                string eText = EntryLanguageInfo.Text.Replace("\r", "\\r").Replace("\n", "\\n");
				stringElement = new XElement("String",
					nameAttribute,
					new XComment(fullCDataComment),
					eText);

			}
			return stringElement;
		}

		#region export to xml
		/// <summary>
		/// Writes all the given entries in the project's default language into one StringTable
		/// saved to _SaveFileName.
		/// </summary>
		public void ExportToXml(BackgroundWorker sender, DoWorkEventArgs e)
		{
			IEnumerable<EntryDescriptor> entriesToExport = e.Argument as IEnumerable<EntryDescriptor>;
			List<EntryDescriptor> toBeExported = entriesToExport.ToList();

			XElement stringsElement = new XElement("StringTable");


			foreach (EntryDescriptor EntryDescriptor  in toBeExported)
			{
				XElement stringElement = CreateEntryElement(EntryDescriptor, EntryDescriptor.Project.DefaultLanguage);

				stringsElement.Add(stringElement);
            }
			
			SaveXmlDocument(stringsElement, _SaveFileName);

		}

		/// <summary>
		/// Runs on the progress worker. It groups entries by package, then by first name field, and
		/// each inner group becomes one file named after that field. With the flag set, files go to
		/// root\Package\Field.xml; otherwise they go to root\IsoCode\Package\Field.xml for each
		/// project language, for example root\fr-FR\Menus\Main.xml.
		/// </summary>
		public void ExportAllEntriesToXml(BackgroundWorker sender, DoWorkEventArgs e, bool _bExportOnlyDefaultLanguage)
		{
			WarningSizeList = "";
			IEnumerable<EntryDescriptor> entriesToExport = e.Argument as IEnumerable<EntryDescriptor>;
			List<EntryDescriptor> toBeExported = entriesToExport.ToList();
			
			// Creates the package folder under the given root and writes one file per group in the
			// given language. It then returns true.
			Func<LanguageDescription, string, string, IEnumerable<IGrouping<string, EntryDescriptor>>, bool> _exportToFile = (_LanguageToExport, _ExportFolder, _PackageName, firstFieldGroupedEntries) =>
			{
				string folder = System.IO.Path.Combine(_ExportFolder, _PackageName);
				Directory.CreateDirectory(folder);

				foreach (IGrouping<string, EntryDescriptor> group in firstFieldGroupedEntries)
				{
					string FileName = group.Key;
					XElement xmlDocument = new XElement("StringTable");

					foreach (EntryDescriptor ed in group)
					{
						XElement stringElement = CreateEntryElement(ed, _LanguageToExport);

						xmlDocument.Add(stringElement);
					}

					string fullFilePath = System.IO.Path.Combine(_ExportFolder, _PackageName, FileName);
					// The group key is the first name field, which holds no dot, so ChangeExtension
					// only appends it: "Menu" gives Menu.xml.
					fullFilePath = System.IO.Path.ChangeExtension(fullFilePath, ".xml");
					// A failed save has been shown to the user and leaves no file to measure.
					if (!SaveXmlDocument(xmlDocument, fullFilePath))
						continue;

					FileInfo fileInfo = new FileInfo(fullFilePath);

					// The threshold is in bytes and is checked on the file as saved.
					if (fileInfo.Length > 400000)
					{
						if (!string.IsNullOrEmpty(WarningSizeList))
						{
							WarningSizeList += "\r\n";
						}
						WarningSizeList += fullFilePath;
					}
				}

				return true;
				
			};

			var groupedByPackage = toBeExported.GroupBy(entry => entry.Package);

			// first let's group by package
			foreach (var packageGroup in groupedByPackage)
			{
				PackageViewModel packageCurrent = packageGroup.Key;
				
				// The first name field becomes the file name, so entries that share it land in the
				// same file.
				var firstFieldGroupedEntries = packageGroup.GroupBy(entry => entry.EntryNameFields.First());


				// Export only defaultlanguage or extract by Languages
				if (_bExportOnlyDefaultLanguage)
				{
					_exportToFile(Project.DefaultLanguage, _SaveFolder, packageCurrent.Name, firstFieldGroupedEntries);
				}
				else
				{
					foreach (LanguageDescription Language in Project.ProjectLanguages)
					{
						// The language folder sits between the chosen root and the package folder.
						string folder = _SaveFolder + @"\" + Language.IsoCode;
						_exportToFile(Language, folder, packageCurrent.Name, firstFieldGroupedEntries);
					}
				}
			}
		}
		/// <summary>
		/// If the save throws an IOException, a message names the file and the method returns
		/// false. Other exceptions propagate to the caller.
		/// </summary>
		private bool SaveXmlDocument(XElement xmlDocument, string fileName)
		{
			bool success = false;
			try
			{
				// The declaration asks for UTF-8 and leaves the standalone flag out.
				var d = new XDocument(new XDeclaration("1.0", "UTF-8", null), xmlDocument);
				d.Save(fileName);
				success = true;
			}
			catch (IOException e)
			{
				string message = string.Format("{0} (Reason: {1})", fileName, e.Message);
				MessageBoxEx.Show(message, "Wwse document file Save failed");
			}


			return success;
		}
		#endregion
    }
}
