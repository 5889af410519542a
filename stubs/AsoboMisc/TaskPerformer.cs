// Replacement for AsoboMisc.TaskPerformer (internal library): the progress reporter a long job
// writes to (ProgressSetMax, ProgressStep, SetMessage, SetStatus) and a progress window reads
// (Max, Value, Message, Status, Changed) and may ask to stop (CancelRequested).
using System;

namespace AsoboMisc
{
    public class TaskPerformer
    {
        public int Max { get; private set; }
        public int Value { get; private set; }
        public string Message { get; private set; } = "";
        public string Status { get; private set; } = "";

        /// <summary>Set by the progress window; the job may look at it and stop.</summary>
        public bool CancelRequested { get; set; }

        /// <summary>Raised on the reporting thread after each change.</summary>
        public event EventHandler Changed;

        public void ProgressSetMax(int max, bool resetValue)
        {
            Max = Math.Max(0, max);
            if (resetValue || Value > Max)
            {
                Value = 0;
            }
            RaiseChanged();
        }

        public void ProgressStep()
        {
            if (Value < Max)
            {
                Value++;
            }
            RaiseChanged();
        }

        public void SetMessage(string message)
        {
            Message = message ?? "";
            RaiseChanged();
        }

        public void SetStatus(string status)
        {
            Status = status ?? "";
            RaiseChanged();
        }

        private void RaiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
