using System.Collections.Generic;
using System.Windows;
using AlnoBex.ViewModels;

namespace AlnoBex.Views
{
    /// <summary>
    /// Lists the entries whose source text changed since a translation batch, with the text in the
    /// batch, the text now, and whether the batch's translation is still valid. OK gives true,
    /// Cancel false.
    /// </summary>
    public partial class CheckModifiedTextsWindow : Window
    {
        public CheckModifiedTextsWindow(List<ModifiedTextViewModel> modifiedTexts)
        {
            InitializeComponent();

            DialogOwner.SetMainWindowOwner(this);

            ModifiedTextsGrid.ItemsSource = modifiedTexts;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
