using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using AsoboMisc;
using AlnoBex.Models;
using AlnoBex.ViewModels;

namespace AlnoBex.Views
{
    /// <summary>
    /// Runs a work on a BackgroundWorker, with the entries as its argument, while showing its
    /// progress; closes when the work is over. Cancel (or closing the window) asks the work to
    /// stop, through CancellationPending, and the window closes once the work has returned.
    /// </summary>
    public partial class ProgressView : Window
    {
        private readonly ProgressViewModel _ViewModel;
        private readonly BackgroundWorker _Worker;
        private readonly IEnumerable<EntryDescriptor> _Argument;
        private bool _WorkCompleted = false;

        public ProgressView(Action<BackgroundWorker, DoWorkEventArgs> work, IEnumerable<EntryDescriptor> argument, string title, string message)
        {
            InitializeComponent();

            DialogOwner.SetMainWindowOwner(this);

            _ViewModel = new ProgressViewModel { Title = title, Message = message };
            _ViewModel.CancelCommand.ExecuteAction = p => RequestCancel();
            DataContext = _ViewModel;

            _Argument = argument;
            _Worker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true,
            };
            _Worker.DoWork += (object sender, DoWorkEventArgs e) => work(_Worker, e);
            _Worker.ProgressChanged += Worker_ProgressChanged;
            _Worker.RunWorkerCompleted += Worker_RunWorkerCompleted;

            Loaded += ProgressView_Loaded;
            Closing += ProgressView_Closing;
        }

        private void ProgressView_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_WorkCompleted && !_Worker.IsBusy)
            {
                _Worker.RunWorkerAsync(_Argument);
            }
        }

        private void RequestCancel()
        {
            if (_Worker.IsBusy && !_Worker.CancellationPending)
            {
                _Worker.CancelAsync();
                _ViewModel.Message = "Cancelling...";
                _ViewModel.RaisePropertyChanged(nameof(ProgressViewModel.Message));
            }
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressBar.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
            if (e.UserState is string message && !_Worker.CancellationPending)
            {
                _ViewModel.Message = message;
                _ViewModel.RaisePropertyChanged(nameof(ProgressViewModel.Message));
            }
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _WorkCompleted = true;
            if (e.Error != null)
            {
                MessageBoxEx.Show(_ViewModel.Title, "The work failed", e.Error.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            Close();
        }

        /// <summary>
        /// The window stays open while the work runs; closing it then asks the work to stop.
        /// </summary>
        private void ProgressView_Closing(object sender, CancelEventArgs e)
        {
            if (!_WorkCompleted)
            {
                e.Cancel = true;
                RequestCancel();
            }
        }
    }
}
