using System;
using RenmeTra.Exceptions;

namespace Milarel.Exceptions
{
	/// <summary>
	/// 画面遷移例外
	/// </summary>
	public class SceneException : MilarelException
	{
		public SceneException(string message) : base(message)
		{
		}

		public SceneException(string message, Exception inner) : base(message, inner)
		{
		}
	    
		/// <summary>
		/// Error code 4, distinct from the other Milarel exceptions.
		/// </summary>
		public override int ErrorCode => 4;
	}
}
