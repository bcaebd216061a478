using System;

namespace CyveDex.Values
{
	/// <summary>
	/// The shared values.
	/// </summary>
	public static class Values
	{
		/// <summary>
		/// No input has arrived.
		/// </summary>
		public static readonly Value NotConnected = new State("Not Connected");

		/// <summary>
		/// The operands are of kinds that the operation does not take.
		/// </summary>
		public static readonly Value TypeMismatch = new State("Type Mismatch");

		/// <summary>
		/// An index above the range.
		/// </summary>
		public static readonly Value OverRange = new State("Over Range");

		/// <summary>
		/// An index below the range.
		/// </summary>
		public static readonly Value UnderRange = new State("Under Range");

		/// <summary>
		/// The boolean true.
		/// </summary>
		public static readonly Boolean True = new Boolean(true);

		/// <summary>
		/// The boolean false.
		/// </summary>
		public static readonly Boolean False = new Boolean(false);

		/// <summary>
		/// The number 0.
		/// </summary>
		public static readonly Double Zero = new Double(0);

		/// <summary>
		/// The number π.
		/// </summary>
		public static readonly Double Pi = new Double(Math.PI);

		/// <summary>
		/// Positive infinity.
		/// </summary>
		public static readonly Double PositiveInfinity = new Double(double.PositiveInfinity);
	}
}
