// Stand-in for the maker's SysaLix.Common library (absent): the result types the project uses.
// A result succeeds when its code is 0.
using System;

namespace SysaLix.Common
{
    public interface IActionResult
    {
        bool Success { get; }
        int Code { get; }
        string Message { get; }
    }

    public interface IActionResult<T> : IActionResult
    {
        T Data { get; }
    }

    public class ActionResult : IActionResult
    {
        public static ActionResult OK => new ActionResult(0, "OK");

        public ActionResult(int code, string message) { Code = code; Message = message; }
        public ActionResult(int code, string message, Exception exception) : this(code, message) { Exception = exception; }
        public ActionResult(int code, Exception exception) : this(code, exception?.Message, exception) { }

        public bool Success => Code == 0;
        public int Code { get; }
        public string Message { get; }
        public Exception Exception { get; }
    }

    public class ActionResult<T> : ActionResult, IActionResult<T>
    {
        public ActionResult() : base(0, "OK") { }
        public ActionResult(T data) : this() { Data = data; }
        public ActionResult(int code, string message) : base(code, message) { }
        public ActionResult(int code, string message, Exception exception) : base(code, message, exception) { }

        public T Data { get; set; }
    }
}
