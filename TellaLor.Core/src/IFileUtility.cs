/*
 * Declares file-system helpers that delete a database or a file by name and log a file's
 * properties.
 */
using System.Diagnostics.CodeAnalysis;

namespace TellaLor.Core
{
    public interface IFileUtility
    {
        void RemoveDatabaseIfExists(string filename);

        bool RemoveFileIfExists(string filename);

        void LogFileProperties(string filename);
    }
}
