using System;

namespace PelteLin.NET
{
	/// <summary>
	/// Exception thrown by the PelteLin data layer.
	/// </summary>
	public class PelteLinException : Exception
	{
		public PelteLinException(string message) : base(message)
		{
		}
	}
}
