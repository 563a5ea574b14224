/*
 * Exception that carries only a caller-supplied message and no inner exception.
 */
using System;

namespace Landedor.ApiClient
{
    public class ApiClientConfigurationException : Exception
    {
        public ApiClientConfigurationException(string message) : base(message)
        {
        }
    }
}
