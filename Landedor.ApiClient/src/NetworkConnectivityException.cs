/*
 * Parameterless exception type; HandleExceptions catches it and marks the call for retry.
 */
using System;
using System.Net.Http;

namespace Landedor.ApiClient
{
    public class NetworkConnectivityException : Exception
    {
        public NetworkConnectivityException()
        {
        }
    }
}
