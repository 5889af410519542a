// Replacement for AsoboMisc.ResultHelper.ReportIfFailed (internal library): the UI half of
// ResultHelper. C# cannot spread one static class over two assemblies, so the extension lives here,
// in the same namespace, and callers keep writing result.ReportIfFailed().
using System.Windows;

namespace AsoboMisc
{
    public static class ResultReporting
    {
        /// <summary>Shows the result's message in an error box when the result failed; does nothing otherwise.</summary>
        public static void ReportIfFailed(this IResult result)
        {
            if (ResultHelper.Failed(result))
            {
                MessageBoxEx.Show("Error", result.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
