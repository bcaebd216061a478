using System;

namespace CyveDex
{
	/// <summary>
	/// The copyright notice of a class.
	/// </summary>
	public class CopyrightAttribute : Attribute
	{
		/// <summary>
		/// The notice.
		/// </summary>
		public string Copyright;

		/// <summary>
		/// Keep the given notice.
		/// </summary>
		public CopyrightAttribute(string copyright)
		{
			Copyright = copyright;
		}
	}
}
