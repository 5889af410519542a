using AsoboMisc.WpfForms;

namespace AlnoBex.Models
{
    /// <summary>
    /// One conflict found while merging a loc file changed outside of the editor. Entry is the
    /// entry on the editor's side (or the base copy of a locally deleted one), OtherEntry the one
    /// outside when there is one. MergeAction is the user's choice, NoAction until made.
    /// </summary>
    public class MergeLogEntry : ViewModel
    {
        public MergeLogEntry(EntryDescriptor entry, EMergeStatus localStatus, EMergeStatus outsideStatus, string message)
            : this(entry, null, localStatus, outsideStatus, message)
        {
        }

        public MergeLogEntry(EntryDescriptor entry, EntryDescriptor otherEntry, EMergeStatus localStatus, EMergeStatus outsideStatus, string message)
        {
            Entry = entry;
            OtherEntry = otherEntry;
            LocalStatus = localStatus;
            OutsideStatus = outsideStatus;
            Message = message;
        }

        public EntryDescriptor Entry { get; }
        public EntryDescriptor OtherEntry { get; }
        public EMergeStatus LocalStatus { get; }
        public EMergeStatus OutsideStatus { get; }
        public string Message { get; }

        public EMergeAction MergeAction
        {
            get => _MergeAction;
            set => SetProperty(ref _MergeAction, value);
        }
        private EMergeAction _MergeAction = EMergeAction.NoAction;
    }
}
