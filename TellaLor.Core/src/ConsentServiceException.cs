/*
 * Exception type that carries no message or data of its own.
 */
using System;

namespace TellaLor.Core
{
    public class ConsentServiceException : Exception
	{
		public ConsentServiceException()
		{
		}
	}
}
