namespace CyveDex.Channels
{
	/// <summary>
	/// Answers a search for the object of the given name, or null when there is none.
	/// </summary>
	public delegate object ObjectSearchEventHandler(string name);
}
