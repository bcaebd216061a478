using System;
using System.Globalization;

namespace CyveDex.Values
{
	/// <summary>
	/// A number. Two numbers combine by ordinary double arithmetic; a number with any other
	/// kind gives TypeMismatch.
	/// </summary>
	public class Double : Value
	{
		/// <summary>
		/// A number of the given value.
		/// </summary>
		public Double(double value) : base(value){}

		/// <summary>
		/// A number as typed, in the invariant culture; an exponent such as 1e5 is allowed.
		/// </summary>
		public Double(string text) : base(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture)){}

		/// <summary>
		/// The number itself.
		/// </summary>
		public override double ToDouble()
		{
			return (double)content;
		}

		/// <summary>
		/// The sum of two numbers.
		/// </summary>
		public override Value Add(Value val)
		{
			return val is Double ? new Double(ToDouble() + val.ToDouble()) : base.Add(val);
		}

		/// <summary>
		/// The difference of two numbers.
		/// </summary>
		public override Value Subtract(Value val)
		{
			return val is Double ? new Double(ToDouble() - val.ToDouble()) : base.Subtract(val);
		}

		/// <summary>
		/// The product of two numbers.
		/// </summary>
		public override Value Multiply(Value val)
		{
			return val is Double ? new Double(ToDouble() * val.ToDouble()) : base.Multiply(val);
		}

		/// <summary>
		/// The quotient of two numbers; a division by zero gives infinity.
		/// </summary>
		public override Value Divide(Value val)
		{
			return val is Double ? new Double(ToDouble() / val.ToDouble()) : base.Divide(val);
		}
	}
}
