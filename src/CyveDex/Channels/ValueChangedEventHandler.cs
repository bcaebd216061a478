using CyveDex.Values;

namespace CyveDex.Channels
{
	/// <summary>
	/// Handles a channel's new value.
	/// </summary>
	public delegate void ValueChangedEventHandler(IChannel sender, Value newVal);
}
