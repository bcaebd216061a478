namespace CyveDex.Values
{
	/// <summary>
	/// A string. Two texts add by joining.
	/// </summary>
	public class Text : Value
	{
		/// <summary>
		/// A text of the given string.
		/// </summary>
		public Text(string text) : base(text){}

		/// <summary>
		/// The two strings joined; any other pairing gives TypeMismatch.
		/// </summary>
		public override Value Add(Value val)
		{
			return val is Text ? new Text(ToString() + val.ToString()) : base.Add(val);
		}
	}
}
