// Replacement for AsoboMisc.WPF.Progress (internal library): runs a job that returns a result
// behind a progress window (AsyncProgressView).
using System;
using System.Threading.Tasks;

namespace AsoboMisc.WPF
{
    public static class Progress
    {
        /// <summary>Runs the job on the UI thread behind a progress window and returns its result;
        /// an exception of the job becomes a failed result.</summary>
        public static IResult Run(Func<TaskPerformer, IResult> task)
        {
            IResult result = Result.Empty;
            var view = new AsyncProgressView(performer =>
            {
                try
                {
                    result = task(performer) ?? Result.Empty;
                }
                catch (Exception ex)
                {
                    result = Result.Failed(ex);
                }
                return Task.FromResult(result.Succeeded);
            }, "Progress", "Please wait...");
            view.ShowDialog();
            return result;
        }
    }
}
