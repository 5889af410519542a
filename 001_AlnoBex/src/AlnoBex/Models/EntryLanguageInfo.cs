using System;
using AsoboMisc.WpfForms;

namespace AlnoBex.Models
{
    /// <summary>
    /// One entry's text in one language, with its translation and voice statuses.
    /// Two infos are equal when their language, text and statuses are, so that an entry and its
    /// clone compare equal. The hash code depends on the language only, so an info stays a stable
    /// dictionary key while its values are swapped.
    /// </summary>
    public class EntryLanguageInfo : ViewModel
    {
        private readonly EntryDescriptor _Entry;

        public EntryLanguageInfo(EntryDescriptor entry, LanguageDescription language)
        {
            _Entry = entry;
            Language = language;
        }

        /// <summary>
        /// A copy of source's values for the given entry.
        /// </summary>
        public EntryLanguageInfo(EntryDescriptor entry, EntryLanguageInfo source)
        {
            _Entry = entry;
            Language = source.Language;
            CopyFrom(source);
        }

        /// <summary>
        /// Takes source's text, statuses and date; the language stays.
        /// </summary>
        public void CopyFrom(EntryLanguageInfo source)
        {
            Text = source.Text;
            LocalizationStatus = source.LocalizationStatus;
            VoiceStatus = source.VoiceStatus;
            LastModifiedDate = source.LastModifiedDate;
        }

        public LanguageDescription Language { get; }

        public string LanguageIsoCode => Language?.IsoCode;

        public string Text
        {
            get => _Text;
            set
            {
                if (SetProperty(ref _Text, value))
                {
                    RaisePropertyChanged(nameof(IsEmpty));
                }
            }
        }
        private string _Text;

        public bool IsEmpty => string.IsNullOrEmpty(Text);

        public ELanguageLocalizationStatus LocalizationStatus
        {
            get => _LocalizationStatus;
            set => SetProperty(ref _LocalizationStatus, value);
        }
        private ELanguageLocalizationStatus _LocalizationStatus = ELanguageLocalizationStatus.TranslationOk;

        public EVoiceStatus VoiceStatus
        {
            get => _VoiceStatus;
            set => SetProperty(ref _VoiceStatus, value);
        }
        private EVoiceStatus _VoiceStatus = EVoiceStatus.NoWave;

        public DateTime LastModifiedDate
        {
            get => _LastModifiedDate;
            set => SetProperty(ref _LastModifiedDate, value);
        }
        private DateTime _LastModifiedDate;

        /// <summary>
        /// Marks the entry dirty; false when its loc file refuses.
        /// </summary>
        public bool SetDirty(bool dirty = true)
        {
            return _Entry.SetDirty(dirty);
        }

        public Project Project => _Entry.Project;

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            EntryLanguageInfo other = obj as EntryLanguageInfo;
            if (other == null)
            {
                return false;
            }
            return Object.Equals(this.Language, other.Language)
                && string.Equals(this.Text, other.Text)
                && this.LocalizationStatus == other.LocalizationStatus
                && this.VoiceStatus == other.VoiceStatus;
        }

        public override int GetHashCode()
        {
            return Language == null ? 0 : Language.GetHashCode();
        }
    }
}
