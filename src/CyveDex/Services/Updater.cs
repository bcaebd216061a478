namespace CyveDex.Services
{
	/// <summary>
	/// The updaters tick at a fixed rate for the parts that work in time rather than on a change
	/// of their inputs.
	/// </summary>
	public class Updater
	{
		/// <summary>
		/// Handles one tick.
		/// </summary>
		public delegate void UpdateEventHandler();
	}
}
