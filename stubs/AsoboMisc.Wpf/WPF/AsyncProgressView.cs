// Replacement for AsoboMisc.WPF.AsyncProgressView (internal library): a small modal window that runs
// a job on the UI thread once it is shown, shows the job's progress (message, bar, status) from its
// TaskPerformer, and closes itself when the job ends.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace AsoboMisc.WPF
{
    public class AsyncProgressView : Window
    {
        private readonly Func<TaskPerformer, Task<bool>> _Task;
        private readonly string _Message;
        private readonly TaskPerformer _Performer = new TaskPerformer();
        private readonly TextBlock _MessageText;
        private readonly ProgressBar _ProgressBar;
        private readonly TextBlock _StatusText;
        private readonly Stopwatch _SinceLastRender = Stopwatch.StartNew();
        private bool _Running;

        public AsyncProgressView(Func<TaskPerformer, Task<bool>> task, string title, string message)
        {
            _Task = task;
            _Message = message ?? "";

            Title = title ?? "";
            Width = 460;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;

            _MessageText = new TextBlock { Text = _Message, TextWrapping = TextWrapping.Wrap };
            _ProgressBar = new ProgressBar { Height = 18, IsIndeterminate = true, Margin = new Thickness(0, 8, 0, 8) };
            _StatusText = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
            var root = new StackPanel { Margin = new Thickness(12) };
            root.Children.Add(_MessageText);
            root.Children.Add(_ProgressBar);
            root.Children.Add(_StatusText);
            Content = root;

            _Performer.Changed += Performer_Changed;
            WindowOwner.Apply(this);
        }

        /// <summary>Starts the job once the window is on screen, and closes the window when it ends.
        /// An exception of the job goes on to the dispatcher after the window is closed.</summary>
        protected override async void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            _Running = true;
            try
            {
                await _Task(_Performer);
            }
            finally
            {
                _Running = false;
                Close();
            }
        }

        /// <summary>While the job runs the window stays open; closing it only asks the job to stop.</summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (_Running)
            {
                e.Cancel = true;
                _Performer.CancelRequested = true;
            }
            base.OnClosing(e);
        }

        private void Performer_Changed(object sender, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(ShowProgress), DispatcherPriority.Background);
                return;
            }

            ShowProgress();
            // The job runs on this thread: now and then let the dispatcher render the window.
            if (_SinceLastRender.ElapsedMilliseconds >= 50)
            {
                Dispatcher.Invoke(() => { }, DispatcherPriority.Background);
                _SinceLastRender.Restart();
            }
        }

        private void ShowProgress()
        {
            _MessageText.Text = _Performer.Message.Length != 0 ? _Performer.Message : _Message;
            _StatusText.Text = _Performer.Status;
            _ProgressBar.IsIndeterminate = _Performer.Max <= 0;
            _ProgressBar.Maximum = Math.Max(1, _Performer.Max);
            _ProgressBar.Value = _Performer.Value;
        }
    }
}
