/*
 * Exception for errors without a more specific type; it always reports error code -1, needs a
 * message and can wrap an inner exception.
 */
using System;

namespace RenmeTra.Exceptions
{
    /// <summary>
    /// 未定義エラー
    /// </summary>
    public class UnhandledException : MilarelException
    {
        public UnhandledException(string message)
            : base(message) { }

        public UnhandledException(string message, Exception inner)
            : base(message, inner) { }

        public override int ErrorCode { get { return -1; } }
    }
}
