using System;
using System.Xml.Serialization;
using AsoboMisc.WpfForms;

namespace AlnoBex.Models
{
    /// <summary>
    /// A language known to the application (AlnoBex.Setup.xml) or listed by a project (.locProj).
    /// Two descriptions are equal when their ISO codes are: the project's source language is read
    /// from the project file as its own instance, and it is then used as a key of dictionaries
    /// filled with the registered instances.
    /// </summary>
    public class LanguageDescription : ViewModel, IEquatable<LanguageDescription>
    {
        /// <summary>
        /// English name, for example "French (France)". A project file must give the same name as
        /// the registered language of the same ISO code.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// For example "fr-FR".
        /// </summary>
        public string IsoCode { get; set; }

        /// <summary>
        /// Whether the language is one of the project's languages. Not stored.
        /// </summary>
        [XmlIgnore]
        public bool IsSelected
        {
            get => _IsSelected;
            set => SetProperty(ref _IsSelected, value);
        }
        private bool _IsSelected = false;

        public LanguageDescription()
        {
        }

        public bool Equals(LanguageDescription other)
        {
            if (other is null)
            {
                return false;
            }
            return string.Equals(this.IsoCode, other.IsoCode);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LanguageDescription);
        }

        public override int GetHashCode()
        {
            return this.IsoCode == null ? 0 : this.IsoCode.GetHashCode();
        }

        public static bool operator ==(LanguageDescription left, LanguageDescription right)
        {
            if (left is null)
            {
                return right is null;
            }
            return left.Equals(right);
        }

        public static bool operator !=(LanguageDescription left, LanguageDescription right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Shown by combo boxes and lists.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
