using CyveDex.Values;

namespace CyveDex.Channels
{
	/// <summary>
	/// A channel: a named source of a value that tells its subscribers when the value changes.
	/// </summary>
	public interface IChannel
	{
		/// <summary>
		/// The channel's current value.
		/// </summary>
		Value Value { get; }

		/// <summary>
		/// Raised with the new value each time the value is set.
		/// </summary>
		event ValueChangedEventHandler ValueChanged;
	}
}
