/*
 * Exception for failed API requests, carrying a message and an optional inner exception like its
 * sibling Milarel exceptions.
 */
using System;
using RenmeTra.Exceptions;
using UnityEngine;

namespace Milarel.Exceptions
{
	/// <summary>
	/// APIリクエスト例外
	/// </summary>
	public class ApiRequestException : MilarelException
	{
		public ApiRequestException(string message) : base(message)
		{
		}

		public ApiRequestException(string message, Exception inner) : base(message, inner)
		{
		}
	    
		/// <summary>
		/// Error code 2, distinct from the other Milarel exceptions.
		/// </summary>
		public override int ErrorCode => 2;
	}
}
