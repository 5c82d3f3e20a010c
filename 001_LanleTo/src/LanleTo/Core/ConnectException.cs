using System;
using System.Windows.Forms;

namespace LanleTo.Core
{
	/// <summary>
	/// Eccezione: impossibile connettersi all'host.
	/// </summary>
	public class ConnectException : Exception
	{
		/// <summary>
		/// The message is passed to Exception unchanged, so callers read it through Message.
		/// </summary>
		public ConnectException(string message) : base(message)
		{
		}
	}
}
