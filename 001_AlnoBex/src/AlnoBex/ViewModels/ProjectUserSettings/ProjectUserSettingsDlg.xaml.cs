using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using AlnoBex.Models;
using AlnoBex.Views;

namespace AlnoBex.ViewModels.ProjectUserSettings
{
    /// <summary>
    /// The project's settings: a check box per registered language, bound to its IsSelected; the
    /// project's default language stays selected. OK gives true and makes the project's language
    /// list (ProjectLanguages) follow the selection; Project.UserEditRequested then adds or removes
    /// the languages in the entries. Cancel, or closing the window, gives every IsSelected back the
    /// value it had when the dialog opened.
    /// </summary>
    public partial class ProjectUserSettingsDlg : Window
    {
        private readonly Project _Project;
        private readonly List<(LanguageDescription Language, bool IsSelected)> _InitialSelection;
        private bool _Validated = false;

        /// <summary>
        /// setupData is not read: the registered languages are the project's.
        /// </summary>
        public ProjectUserSettingsDlg(Project project, SetupData setupData)
        {
            InitializeComponent();
            DialogOwner.SetMainWindowOwner(this);

            _Project = project;
            _InitialSelection = project.RegisteredLanguages.Values.Select(language => (language, language.IsSelected)).ToList();

            foreach (LanguageDescription language in project.RegisteredLanguages.Values)
            {
                // A language of the project is shown selected, even if it was added without
                // being marked (the language.dll import adds it this way).
                bool isDefaultLanguage = language.Equals(project.DefaultLanguage);
                if (isDefaultLanguage || project.ProjectLanguages.Contains(language))
                {
                    language.IsSelected = true;
                }

                CheckBox checkBox = new CheckBox
                {
                    Content = $"{language.Name} ({language.IsoCode})",
                    IsEnabled = !isDefaultLanguage,
                    Margin = new Thickness(0, 0, 0, 4),
                };
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(LanguageDescription.IsSelected)) { Source = language, Mode = BindingMode.TwoWay });
                LanguagesPanel.Children.Add(checkBox);
            }

            Closed += ProjectUserSettingsDlg_Closed;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (LanguageDescription language in _Project.RegisteredLanguages.Values)
            {
                bool inProject = _Project.ProjectLanguages.Contains(language);
                if (language.IsSelected && !inProject)
                {
                    _Project.ProjectLanguages.Add(language);
                }
                else if (!language.IsSelected && inProject)
                {
                    _Project.ProjectLanguages.Remove(language);
                }
            }
            if (_Project.SelectedLanguage != null && !_Project.ProjectLanguages.Contains(_Project.SelectedLanguage))
            {
                _Project.SelectedLanguage = _Project.DefaultLanguage;
            }

            _Validated = true;
            DialogResult = true;
        }

        private void ProjectUserSettingsDlg_Closed(object sender, System.EventArgs e)
        {
            if (!_Validated)
            {
                foreach ((LanguageDescription language, bool isSelected) in _InitialSelection)
                {
                    language.IsSelected = isSelected;
                }
            }
        }
    }
}
