using System;
using System.Globalization;

namespace CyveDex.Values
{
	/// <summary>
	/// The base of every value that a channel or an expression node holds. It wraps one .NET
	/// value, a double, a bool or a string, and equals, compares and shows by that content.
	/// </summary>
	public abstract class Value : IComparable, IConvertible
	{
		/// <summary>
		/// The wrapped .NET value.
		/// </summary>
		protected IComparable content;

		/// <summary>
		/// Wrap the given content.
		/// </summary>
		protected Value(IComparable content)
		{
			this.content = content;
		}

		/// <summary>
		/// This value plus another. Only the kinds that can be added override this; any other
		/// pairing gives TypeMismatch.
		/// </summary>
		public virtual Value Add(Value val)
		{
			return Values.TypeMismatch;
		}

		/// <summary>
		/// This value minus another, or TypeMismatch.
		/// </summary>
		public virtual Value Subtract(Value val)
		{
			return Values.TypeMismatch;
		}

		/// <summary>
		/// This value times another, or TypeMismatch.
		/// </summary>
		public virtual Value Multiply(Value val)
		{
			return Values.TypeMismatch;
		}

		/// <summary>
		/// This value divided by another, or TypeMismatch.
		/// </summary>
		public virtual Value Divide(Value val)
		{
			return Values.TypeMismatch;
		}

		/// <summary>
		/// The value as a number, NaN for whatever is not a number.
		/// </summary>
		public virtual double ToDouble()
		{
			return double.NaN;
		}

		/// <summary>
		/// Two values are equal when they are of the same kind and hold equal content.
		/// </summary>
		public override bool Equals(object obj)
		{
			Value val = obj as Value;
			return val!=null && val.GetType()==GetType() && content.Equals(val.content);
		}

		/// <summary>
		/// The hash of the content.
		/// </summary>
		public override int GetHashCode()
		{
			return content.GetHashCode();
		}

		/// <summary>
		/// The content as text, numbers in the invariant culture.
		/// </summary>
		public override string ToString()
		{
			return Convert.ToString(content, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Compare with a value of the same kind.
		/// </summary>
		public int CompareTo(object obj)
		{
			return content.CompareTo(((Value)obj).content);
		}

		#region IConvertible

		/// <summary>
		/// Numbers and booleans convert as their content does, non-zero being true; text and the
		/// states are not numbers and throw.
		/// </summary>
		private IConvertible Convertible
		{
			get
			{
				if(content is string)
					throw new InvalidCastException(ToString() + " is not a number");
				return (IConvertible)content;
			}
		}

		TypeCode IConvertible.GetTypeCode() { return TypeCode.Object; }
		bool IConvertible.ToBoolean(IFormatProvider provider) { return Convertible.ToBoolean(provider); }
		byte IConvertible.ToByte(IFormatProvider provider) { return Convertible.ToByte(provider); }
		char IConvertible.ToChar(IFormatProvider provider) { return Convertible.ToChar(provider); }
		DateTime IConvertible.ToDateTime(IFormatProvider provider) { return Convertible.ToDateTime(provider); }
		decimal IConvertible.ToDecimal(IFormatProvider provider) { return Convertible.ToDecimal(provider); }
		double IConvertible.ToDouble(IFormatProvider provider) { return Convertible.ToDouble(provider); }
		short IConvertible.ToInt16(IFormatProvider provider) { return Convertible.ToInt16(provider); }
		int IConvertible.ToInt32(IFormatProvider provider) { return Convertible.ToInt32(provider); }
		long IConvertible.ToInt64(IFormatProvider provider) { return Convertible.ToInt64(provider); }
		sbyte IConvertible.ToSByte(IFormatProvider provider) { return Convertible.ToSByte(provider); }
		float IConvertible.ToSingle(IFormatProvider provider) { return Convertible.ToSingle(provider); }
		string IConvertible.ToString(IFormatProvider provider) { return Convertible.ToString(provider); }
		object IConvertible.ToType(Type conversionType, IFormatProvider provider) { return Convertible.ToType(conversionType, provider); }
		ushort IConvertible.ToUInt16(IFormatProvider provider) { return Convertible.ToUInt16(provider); }
		uint IConvertible.ToUInt32(IFormatProvider provider) { return Convertible.ToUInt32(provider); }
		ulong IConvertible.ToUInt64(IFormatProvider provider) { return Convertible.ToUInt64(provider); }

		#endregion
	}
}
