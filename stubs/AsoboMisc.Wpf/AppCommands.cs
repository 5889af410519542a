// Replacement for AsoboMisc.AppCommands (internal library): the application's commands by name,
// one RoutedUICommand each, with their texts read from AppCommands.xml:
//   <AppCommands>
//     <Command Name="Save" Text="Save"/>   (Text defaults to Name)
//   </AppCommands>
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using System.Xml.Linq;

namespace AsoboMisc
{
    public class AppCommands
    {
        private const string FileName = "AppCommands.xml";

        private readonly Dictionary<string, RoutedUICommand> _Commands = new Dictionary<string, RoutedUICommand>(StringComparer.Ordinal);

        public static AppCommands Instance { get; } = new AppCommands();

        private AppCommands()
        {
        }

        /// <summary>
        /// Reads AppCommands.xml from the application folder and gives each named command its text (a
        /// command already handed out is updated, not replaced). A missing file loads nothing:
        /// every command then shows its name.
        /// </summary>
        public void LoadCommands()
        {
            string filePath = Path.Combine(AppContext.BaseDirectory, FileName);
            if (!File.Exists(filePath))
            {
                return;
            }

            foreach (XElement element in XDocument.Load(filePath).Root.Elements("Command"))
            {
                string name = (string)element.Attribute("Name");
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }

                RoutedUICommand command = GetCommand(name);
                command.Text = (string)element.Attribute("Text") ?? name;
            }
        }

        /// <summary>The command of that name; an unknown name gets a new command showing the name.</summary>
        public RoutedUICommand GetCommand(string name)
        {
            if (!_Commands.TryGetValue(name, out RoutedUICommand command))
            {
                command = new RoutedUICommand(name, name, typeof(AppCommands));
                _Commands.Add(name, command);
            }
            return command;
        }
    }
}
