using System;

namespace CyveDex
{
	/// <summary>
	/// One change made to a class.
	/// </summary>
	public class ChangeRecordAttribute : Attribute
	{
		/// <summary>
		/// The version the change made.
		/// </summary>
		public double Version;

		/// <summary>
		/// The date of the change, as written.
		/// </summary>
		public string Date;

		/// <summary>
		/// Who made the change.
		/// </summary>
		public string Author;

		/// <summary>
		/// What the change was.
		/// </summary>
		public string Description;

		/// <summary>
		/// Keep the given record.
		/// </summary>
		public ChangeRecordAttribute(double version, string date, string author, string description)
		{
			Version = version;
			Date = date;
			Author = author;
			Description = description;
		}
	}
}
