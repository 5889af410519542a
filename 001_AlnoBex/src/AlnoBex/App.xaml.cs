/*
 * Sets up the WPF application object. The constructor hooks the two process-wide
 * unhandled-exception events and turns off UNC path handling in FileHelper before any window
 * opens. Each handler only takes the exception out of its event arguments. SendExceptionMail
 * builds a crash report from the environment, the exception and the whole current log file. It
 * mails the report with the exception file and the log attached, then tells the user in a message
 * box whether the mail was sent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using AsoboMisc;
using Logger = AsoboMisc.Logger;

namespace AlnoBex
{

    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {

        /// <summary>
        /// Format for the report mail subject: {0} is the user name, {1} the machine name and {2}
        /// the local time of the report.
        /// </summary>
        private static string C_STR_REPORT_MAIL_FORMAT = "[KLM] Exception caught - {0} / {1} ({2})";

        /// <summary>
        /// Subscribing in the constructor means exceptions from the dispatcher thread and from any
        /// other thread reach a handler before startup code runs.
        /// </summary>
        public App()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            System.Windows.Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);

            // Disable UNC file path
            FileHelper.EnableUNCFilePathManagement = false;
        }

        /// <summary>
        /// Raised for exceptions left unhandled on the UI dispatcher; e.Handled is not set here, so
        /// WPF goes on with its default handling.
        /// </summary>
        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Exception ex = e.Exception;
        }

        /// <summary>
        /// Raised for exceptions left unhandled on any thread; ExceptionObject is typed as object,
        /// so this cast assumes a System.Exception was thrown.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
        }

        /// <summary>
        /// Sends an email for KLM crash report
        /// </summary>
        private static void SendExceptionMail(Exception e, string _strExceptionFilename, string mailServerAddress, string mailServerPort, List<string> mailRecipientAddresses)
        {
            // One timestamp is taken so that the subject and the body show the same time.
            DateTime now = DateTime.Now;

            string author = AsoboMisc.Mailer.GetMailAddress(Environment.UserName);
            string subject = string.Format(C_STR_REPORT_MAIL_FORMAT, Environment.UserName, Environment.MachineName, now.ToString());
            StringBuilder content = new StringBuilder();
            content.AppendLine();
            content.AppendLine("# Environment");
            content.AppendLine("- Directory: \t" + Environment.CurrentDirectory);
            content.AppendLine("- Date Time: \t" + now.ToString());
            content.AppendLine("- Machine: \t" + Environment.MachineName);
            content.AppendLine("- Domain: \t" + Environment.UserDomainName);
            content.AppendLine("- User Name: \t" + Environment.UserName);
            content.AppendLine("- OS Version: \t" + Environment.OSVersion.VersionString);
            content.AppendLine("- Processors: \t" + Environment.ProcessorCount);
            content.AppendLine();
            content.AppendLine();
            content.AppendLine("# Exception");
            content.AppendLine("- Message: \t" + e.Message);
            content.AppendLine("- Source: \t" + e.Source);
            content.AppendLine("- TargetSite: \t" + e.TargetSite);
            content.AppendLine("- StackTrace: \n" + e.StackTrace);
            content.AppendLine();
            content.AppendLine();
            content.AppendLine("# Log");
            // The whole log file is copied into the body as well as attached below; StreamReader
            // throws if the log file is missing, and that exception leaves this method before any
            // mail is sent.
            using (System.IO.StreamReader log = new System.IO.StreamReader(Logger.Instance.Logfilename))
            {
                content.AppendLine(log.ReadToEnd());
            }

            string body = content.ToString();

            List<string> attachments = new List<string>();
            // The exception file is looked for in the current working directory, joined by plain
            // string concatenation with a backslash.
            attachments.Add(Directory.GetCurrentDirectory() + "\\" + _strExceptionFilename);
            attachments.Add(Logger.Instance.Logfilename);


            Mailer srv = new Mailer(mailServerAddress, mailServerPort);
            // Send reports success as a bool, which only decides the last line of the message
            // shown to the user.
            bool sent = srv.Send(author, mailRecipientAddresses, subject, body, attachments);
            string msg = "!\\ Error - an exception was caught:\n\t" + e.Message;
            msg += "\nRemoteTool will end. Check the file log.txt.";

            if (sent)
                msg += "\n\nA report mail has been sent to programmers.";
            else
                msg += "\n\n/!\\ Failed to send report mail to programmers.";


            System.Windows.MessageBox.Show(msg, "KLM - Exception", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }
}
