using System;

namespace CyveDex
{
	/// <summary>
	/// The project that a class was made under.
	/// </summary>
	public class ReferenceAttribute : Attribute
	{
		/// <summary>
		/// The project's number.
		/// </summary>
		public string ProjectNumber;

		/// <summary>
		/// The project's name.
		/// </summary>
		public string ProjectName;
	}
}
