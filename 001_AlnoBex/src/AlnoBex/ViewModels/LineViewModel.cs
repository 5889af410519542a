/*
 * Holds one line of text with its line number for display as highlighted context; both are plain
 * auto-properties set in the constructor, so later changes raise no change notification.
 */
using AsoboMisc;
using AsoboMisc.WpfForms;
using AlnoBex.Models;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Windows;

namespace AlnoBex.ViewModels
{
    // used to show highlighted context : line number and line
    public class LineViewModel : ViewModel
    {
        public string Line { get; set; }
        public int LineNumber { get; set; }

        public LineViewModel(string line, int lineNumber)
        {
            Line = line;
            LineNumber = lineNumber;
        }
    }
}
