/*
 * Declares an exception type that adds no fields or behavior beyond System.Exception; each
 * constructor just forwards to the base.
 */
namespace TellaLor.ApiClient.Model
{
    using System;

    public class AppProgramMigratedException : Exception
    {
        public AppProgramMigratedException()
        {
        }

        public AppProgramMigratedException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception available as InnerException.
        /// </summary>
        public AppProgramMigratedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
