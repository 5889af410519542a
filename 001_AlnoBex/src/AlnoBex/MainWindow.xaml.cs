/*
 * Hosts the main window. The constructor loads the application commands, binds a
 * MainWindowViewModel as the data context, closes the window when the view model raises
 * RequestClose, and logs each routed command executed in the window. On load it restores the
 * docking layout, then queues view-model initialization. On closing it lets the view model cancel,
 * and saves the layout only if closing goes ahead.
 */
using AlnoBex.Models;
using AsoboMisc;

using Microsoft.Win32;

using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using Xceed.Wpf.Toolkit;

namespace AlnoBex
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		internal const string AppName = "ZALRORELLocalizationManager";

		public MainWindow()
		{
			Licenser.LicenseKey = "XXXXX-XXXXX-XXXXX-XXXX";

			AppCommands.Instance.LoadCommands();

			var vm = new MainWindowViewModel();
			DataContext = vm;
			// Close raises Window_Closing, so a close requested by the view model can still be
			// cancelled and the layout still gets saved.
			vm.RequestClose += (s, e) => Close();

			InitializeComponent();

			// A preview handler on the window sees commands executed anywhere in its element tree
			// before the command's own handler runs.
			CommandManager.AddPreviewExecutedHandler(this, OnPreviewCommandExecuted);
		}

		private void OnPreviewCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Any exception while formatting or logging is ignored, so logging cannot stop the
			// command itself.
			try
			{
				StringBuilder sb = new();
				sb.AppendFormat("Command Executed @ {0}", DateTime.Now);
				sb.AppendLine();
				// Commands that are not RoutedCommand instances are logged with the name "n/a".
				var name = e.Command is RoutedCommand routedCmd
					? routedCmd.Name
					: "n/a";
				sb.AppendFormat("  Name={0}; Parameter=<<{1}>>; OriginalSource=<<{2}>> Source=<<{3}>>",
					name, e.Parameter, e.OriginalSource, e.Source);
				sb.AppendLine();
				Logger.Instance.Log(sb.ToString());
			}
			catch (Exception) { }
		}
		private void OnCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			LoadCurrentLayout();

			var vm = DataContext as MainWindowViewModel;
			// BeginInvoke defers Init until after this Loaded handler returns, so the layout is
			// applied first.
			this.Dispatcher.BeginInvoke(() => vm.Init());
		}

		private void EntriesGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			// The entry's loc file refuses an edit when it changed on disk (it is reloaded then).
			if (e.Row.Item is EntryDescriptor entry && !entry.LocFile.CanBeginEdit())
			{
				e.Cancel = true;
			}
		}

		#region Save/Load layouts

		private void OnSaveLayout(object sender, RoutedEventArgs e)
		{
			SaveCurrentLayout();
		}

		private void SaveCurrentLayout()
		{
			var path = AppDomain.CurrentDomain.BaseDirectory;

			var suffix = "Layout";
			var serializer = new XmlLayoutSerializer(dockManager);
			// Overwrites any earlier saved layout in ZALRORELLocalizationManager.Layout.config in the
			// application folder.
			using var stream = new StreamWriter($"{path}\\{AppName}.{suffix}.config");
			serializer.Serialize(stream);
		}

		private void OnLoadLayout(object sender, RoutedEventArgs e)
		{
			LoadCurrentLayout();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			var vm = DataContext as MainWindowViewModel;
			vm.Closing(sender, e);

			// The layout is saved only when no handler, including the view model, has cancelled
			// the close.
			if (e.Cancel == false)
			{
				SaveCurrentLayout();
			}
		}

		private void LoadCurrentLayout()
		{
			var path = AppDomain.CurrentDomain.BaseDirectory;
			// A layout the user saved takes precedence over the default layout shipped in the same
			// folder.
			if (File.Exists($"{path}\\{AppName}.Layout.config"))
			{
				LoadLayout($"{path}\\{AppName}.Layout.config");
			}
			else
			{
				LoadLayout($"{path}\\AlnoBex.Layout.default.config");
			}
		}

		private void OnResetLayout(object sender, RoutedEventArgs e)
		{
			// Deleting the saved layout makes LoadCurrentLayout fall back to the default file.
			File.Delete($"{AppDomain.CurrentDomain.BaseDirectory}\\{AppName}.Layout.config");
			LoadCurrentLayout();
		}

		private void LoadLayout(string filePath)
		{
			var serializer = new XmlLayoutSerializer(dockManager);

			serializer.LayoutSerializationCallback += (s, e2) =>
			{
			};

			try
			{
				// If the file is missing or unreadable, the error is swallowed, so a bad layout
				// file does not stop the window from loading.
				serializer.Deserialize(filePath);
			}
			catch (Exception) { }
			finally
			{
			}
		}

		#endregion Layouts

	}
}
