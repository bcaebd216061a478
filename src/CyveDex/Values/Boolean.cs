namespace CyveDex.Values
{
	/// <summary>
	/// A boolean, the result of a comparison or a logical operator.
	/// </summary>
	public class Boolean : Value
	{
		/// <summary>
		/// A boolean of the given value.
		/// </summary>
		public Boolean(bool value) : base(value){}
	}
}
