using System;
using RenmeTra.Exceptions;

namespace Milarel.Exceptions
{
	/// <summary>
	/// Assetbundleダウンロード例外
	/// </summary>
	public class AssetbundleDownloadException : MilarelException
	{
		public AssetbundleDownloadException(string message) : base(message)
		{
		}

		public AssetbundleDownloadException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Error code 1, distinct from the other Milarel exceptions.
		/// </summary>
		public override int ErrorCode => 1;
	}
}
