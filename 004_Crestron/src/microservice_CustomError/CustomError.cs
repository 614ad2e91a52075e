/*
 * Builds an error record holding an HTTP status, a message, a severity, an optional user code, and
 * the calling member, file and line, which the compiler fills in through the caller-info
 * attributes. Both public constructors chain to the private one, which sets the shared fields and
 * splits the stack trace into lines. ToString and AsString render the same multi-line text.
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;

namespace microservice_CustomError
{
    /// <summary>
    /// Represents a cs file or line number on which an exception was thrown.
    /// </summary>
    public class CustomError
    {
        /// <summary>
        /// Takes the message, the type name and the stack trace from the exception. The exception
        /// must not be null, because its StackTrace is read in the chained call before this body
        /// runs. Severity defaults to Exception. The caller-info values are filled in only when the
        /// caller leaves those arguments out.
        /// </summary>
        public CustomError(HttpStatusCode statuscode, Exception exception, CustomError.SeverityEnum severity = SeverityEnum.Exception, string userCode = "",
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0) : this(severity, userCode, memberName, sourceFilePath, sourceLineNumber, exception.StackTrace)
        {
            this.StatusCode = statuscode;
            this.ErrorMessage = exception.Message;
            this.ExceptionType = exception.GetType().Name;
        }

        /// <summary>
        /// For errors that have no exception: ExceptionType is empty, the stack trace becomes a
        /// single empty line, and Severity defaults to Error.
        /// </summary>
        public CustomError(HttpStatusCode statuscode, String errorMessage, CustomError.SeverityEnum severity = SeverityEnum.Error, string userCode = "",
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0) : this(severity, userCode, memberName, sourceFilePath, sourceLineNumber, String.Empty)
        {
            this.StatusCode = statuscode;
            this.ErrorMessage = errorMessage;
            this.ExceptionType = String.Empty;
        }

        private CustomError(CustomError.SeverityEnum severity, string userCode, string memberName, string sourceFilePath, int sourceLineNumber, string stackTrace)
        {
            this.Severity = severity;
            this.MemberName = memberName;
            this.UserCode = userCode;
            this.SourceFilePath = sourceFilePath;
            this.SourceLineNumber = sourceLineNumber;
            // A null trace is treated as empty, which gives an array with one empty element. For
            // example, "a\nb" becomes ["a","b"]. Only "\n" splits, so any "\r" before it stays at
            // the end of a line.
            this.StackTrace = (stackTrace ?? String.Empty).Split(new string[] { "\n" }, System.StringSplitOptions.None);
        }

        public CustomError.SeverityEnum Severity { get; set; }

        public HttpStatusCode StatusCode { get; set; }
        public string UserCode { get; set; }
        public string ErrorMessage { get; set; }
        public string MemberName { get; set; }
        public string SourceFilePath { get; set; }
        public int SourceLineNumber { get; set; }
        public string ExceptionType { get; set; }
        public string[] StackTrace { get; set; }

        /// <summary>
        /// Same text as ToString, offered as a property. Severity, UserCode and MemberName are left
        /// out of it.
        /// </summary>
        public string AsString
        {
            get
            {
                return
                    "Status Code: " + StatusCode.ToString() + "\n" +
                    "Type: " + this.ExceptionType + ", Error: " + this.ErrorMessage + "\n" +
                    "Source File: " + this.SourceFilePath + "\n" +
                    string.Format("Line Number: {0}\n", this.SourceLineNumber) +
                    "Stack Trace: " + string.Join("\n", this.StackTrace, 0, this.StackTrace.Length);
            }
        }

        public override string ToString()
        {
            return
               "Status Code: " + StatusCode.ToString() + "\n" +
                "Type: " + this.ExceptionType + ", Error: " + this.ErrorMessage + "\n" +
                "Source File: " + this.SourceFilePath + "\n" +
                string.Format("Line Number: {0}\n", this.SourceLineNumber) +
                "Stack Trace: " + string.Join("\n", this.StackTrace, 0, this.StackTrace.Length);
        }

        public enum SeverityEnum
        {
            None = 0,
            Warning = 1,
            Error = 2,
            Exception = 3
        }

    }

}
