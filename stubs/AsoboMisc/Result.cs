// Replacement for AsoboMisc.IResult, AsoboMisc.Result and AsoboMisc.ResultHelper (internal library):
// the outcome of an operation, success or failure with a message. ResultHelper.ReportIfFailed, which
// shows a message box, is UI and lives in AsoboMisc.Wpf.
using System;

namespace AsoboMisc
{
    public interface IResult
    {
        bool Succeeded { get; }
        string Message { get; }
    }

    public class Result : IResult
    {
        /// <summary>The one success instance: callers compare against it by reference.</summary>
        public static IResult Empty { get; } = new Result(true, "");

        private Result(bool succeeded, string message)
        {
            Succeeded = succeeded;
            Message = message ?? "";
        }

        public bool Succeeded { get; }
        public string Message { get; }

        public static IResult Failed(string message)
        {
            return new Result(false, message);
        }

        public static IResult Failed(Exception exception)
        {
            return new Result(false, exception?.Message);
        }
    }

    public static class ResultHelper
    {
        /// <summary>True when there is a result and it did not succeed.</summary>
        public static bool Failed(IResult result)
        {
            return result != null && !result.Succeeded;
        }
    }
}
