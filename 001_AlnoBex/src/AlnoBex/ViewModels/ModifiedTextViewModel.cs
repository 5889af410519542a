/*
 * Pairs an entry with two versions of its text, TextInBatch and TextInKLM, both fixed at
 * construction. Only TranslationValid can change afterwards; it starts true and raises change
 * notification through SetProperty, and EntryName reads the entry's Name on each access.
 */
using AsoboMisc.WpfForms;
using AlnoBex.Models;
namespace AlnoBex.ViewModels
{


    public class ModifiedTextViewModel : ViewModel
	{
		public string TextInBatch { private set; get; }
		public string TextInKLM { private set; get; }
        public EntryDescriptor EntryDescriptor;


        bool _TranslationValid = true;
		public bool TranslationValid 
		{
			set { SetProperty(ref _TranslationValid, value); }
			get { return _TranslationValid; }
		}

        public string EntryName => EntryDescriptor.Name;



        public ModifiedTextViewModel(EntryDescriptor entryDescriptor, string textInBatch, string textInKLM)
		{
            EntryDescriptor = entryDescriptor;
            TextInBatch = textInBatch;
			TextInKLM = textInKLM;
		}
	}
}
