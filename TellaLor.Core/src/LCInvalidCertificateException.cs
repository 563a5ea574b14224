/*
 * An exception whose only data is the message passed to the base class.
 */
using System;

namespace TellaLor.Core
{
    public class LCInvalidCertificateException : Exception
    {
        public LCInvalidCertificateException(string message) : base(message) { }
    }
}
