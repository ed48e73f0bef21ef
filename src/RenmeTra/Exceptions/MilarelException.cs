/*
 * Abstract base for the project's exceptions; each subclass supplies a numeric error code through
 * ErrorCode, alongside the usual message and inner exception.
 */
using System;

namespace RenmeTra.Exceptions
{
    public abstract class MilarelException : Exception {
        protected MilarelException()
            : base() { }

        protected MilarelException(string message)
            : base(message) { }

        protected MilarelException(string message, Exception inner)
            : base(message, inner) { }

        public abstract int ErrorCode { get; }
    }
}
