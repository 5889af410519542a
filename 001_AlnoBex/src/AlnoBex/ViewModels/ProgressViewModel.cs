/*
 * Carries a title, a message and a cancel command for a progress display; the command is created
 * in the constructor, so it is non-null until a caller replaces it.
 */
using AsoboMisc;
using AsoboMisc.WpfForms;
using AlnoBex.Models;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Windows;

namespace AlnoBex.ViewModels
{
	public class ProgressViewModel : ViewModel
	{
		public string Title { set; get; }
		public string Message { set; get; }
		public SimpleCommand CancelCommand { get; set; }
		public ProgressViewModel()
		{
			CancelCommand = new SimpleCommand();
		}
	}
}
