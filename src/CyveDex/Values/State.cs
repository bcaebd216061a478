namespace CyveDex.Values
{
	/// <summary>
	/// A state such as Not Connected or Type Mismatch, in place of a result. It reads as its
	/// name and is not a number.
	/// </summary>
	public class State : Value
	{
		/// <summary>
		/// A state of the given name.
		/// </summary>
		public State(string name) : base(name){}
	}
}
