using System;
using RenmeTra.Exceptions;

namespace Milarel.Exceptions
{
	/// <summary>
	/// UI処理例外
	/// </summary>
	public class UIException : MilarelException
	{
		public UIException(string message) : base(message)
		{
		}

		public UIException(string message, Exception inner) : base(message, inner)
		{
		}
	    
		/// <summary>
		/// Error code 3, distinct from the other Milarel exceptions.
		/// </summary>
		public override int ErrorCode => 3;
	}
}
