/*
 * Event data that declares no members beyond those of EventArgs.
 */
using System;

namespace Landedor.ApiClient
{
	public class AuthenticationRequiredEventArgs : EventArgs
	{
		public AuthenticationRequiredEventArgs()
		{

		}
	}
}
