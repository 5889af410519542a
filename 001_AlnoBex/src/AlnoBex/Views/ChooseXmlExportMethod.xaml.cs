using System.Windows;

namespace AlnoBex.Views
{
    /// <summary>
    /// Asks whether an XML export writes the default language only or every project language.
    /// OK gives true, Cancel false.
    /// </summary>
    public partial class ChooseXmlExportMethod : Window
    {
        public ChooseXmlExportMethod()
        {
            InitializeComponent();

            DialogOwner.SetMainWindowOwner(this);
        }

        /// <summary>
        /// True when the default language only is chosen, false for all languages. A plain value set
        /// by OK, so that the export's worker thread can read it.
        /// </summary>
        public bool ExportOnlyDefaultLanguage { get; private set; }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            ExportOnlyDefaultLanguage = DefaultLanguageOnlyRadioButton.IsChecked == true;
            DialogResult = true;
        }
    }
}
