using System;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Shell;
using Task = System.Threading.Tasks.Task;

namespace ZALRORELTemplates
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// It registers itself with the shell, allows background loading and provides
    /// the options page used to configure the SDK location.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [ProvideOptionPage(typeof(ZALRORELOptionsPage), "Package Options", "General", 0, 0, true)]
    [Guid(ZALRORELTemplatesPackage.PackageGuidString)]
    public sealed class ZALRORELTemplatesPackage : AsyncPackage
    {
        /// <summary>
        /// ZALRORELTemplatesPackage GUID string.
        /// </summary>
        public const string PackageGuidString = "04DD18B2-37EC-46D9-BBB2-8C82E14D3FC9";

        #region Package Members

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token to monitor for initialization cancellation, which can occur when VS is shutting down.</param>
        /// <param name="progress">A provider for progress updates.</param>
        /// <returns>A task representing the async work of package initialization, or an already completed task if there is none. Do not return null from this method.</returns>
        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            // Switches to the UI thread
            await this.JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
        }

        #endregion
    }
}
