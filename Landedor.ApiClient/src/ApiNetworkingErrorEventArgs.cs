/*
 * Networking-error event data that adds a retry flag and a message to the exception and completion
 * source kept by the base class.
 */
using System;
using System.Threading.Tasks;

namespace Landedor.ApiClient
{
	public class ApiNetworkingErrorEventArgs : NetworkingErrorEventArgs
	{
		public bool Retry { get; private set; }
		public string Message { get; private set; }

		public ApiNetworkingErrorEventArgs(Exception ex, TaskCompletionSource<bool> tcs, bool retry, string message) : base(ex, tcs)
		{
			Retry = retry;
			Message = message;
		}
	}
}
