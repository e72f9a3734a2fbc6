/*
 * Exception thrown to stop a command when the user cancels its progress dialog.
 */
using System;

namespace Calrerel.Common.UI
{
    public class AbortCommandException : Exception
    {
        public AbortCommandException(string message)
            : base(message)
        {
        }
    }
}
