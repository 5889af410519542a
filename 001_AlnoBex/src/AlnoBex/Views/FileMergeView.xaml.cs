using System.Collections.Generic;
using System.Windows;
using AlnoBex.Models;

namespace AlnoBex.Views
{
    /// <summary>
    /// Lists the conflicts of a merge, each with the choice of the version to keep (its
    /// MergeAction). OK gives true, Cancel false; a conflict left without a choice keeps NoAction.
    /// </summary>
    public partial class FileMergeView : Window
    {
        public FileMergeView(List<MergeLogEntry> mergeLog)
        {
            InitializeComponent();

            DialogOwner.SetMainWindowOwner(this);

            MergeLogGrid.ItemsSource = mergeLog;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
