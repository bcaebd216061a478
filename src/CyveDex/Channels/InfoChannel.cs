using System;
using System.ComponentModel;
using System.Runtime.Serialization;

using CyveDex.Values;

namespace CyveDex.Channels
{
	/// <summary>
	/// The plain channel that holds a value, and the base of the channels that compute one.
	/// </summary>
	[Serializable]
	public class InfoChannel : IChannel, INotifyPropertyChanged
	{
		private Value value = CyveDex.Values.Values.NotConnected;

		/// <summary>
		/// Raised with the new value each time the value is set.
		/// </summary>
		public event ValueChangedEventHandler ValueChanged;

		/// <summary>
		/// Raised when a property of the channel changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised when the channel looks for another channel by name. Whoever holds the channels
		/// answers with the channel of that name.
		/// </summary>
		public event ObjectSearchEventHandler ObjectSearch;

		/// <summary>
		/// A channel that is not connected.
		/// </summary>
		public InfoChannel()
		{
		}

		/// <summary>
		/// Deserialising constructor. The value is live, so it starts NotConnected again.
		/// </summary>
		protected InfoChannel(SerializationInfo info, StreamingContext context)
		{
		}

		/// <summary>
		/// The base keeps nothing across serialization; a subclass stores its own settings.
		/// </summary>
		protected void GetObjectData(SerializationInfo info, StreamingContext context)
		{
		}

		/// <summary>
		/// The channel's value. Setting it tells the subscribers.
		/// </summary>
		public Value Value
		{
			get{ return value;}
			set
			{
				this.value = value;
				if(ValueChanged!=null)
					ValueChanged(this,value);
			}
		}

		/// <summary>
		/// Connect the channel to its inputs. The base has none.
		/// </summary>
		public virtual void Connect()
		{
		}

		/// <summary>
		/// Disconnect the channel from its inputs. The base has none.
		/// </summary>
		public virtual void Disconnect()
		{
		}

		/// <summary>
		/// Fire the PropertyChanged event for the named property.
		/// </summary>
		protected void OnPropertyChanged(string propertyName)
		{
			if(PropertyChanged!=null)
				PropertyChanged(this,new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Fire the ObjectSearch event. Returns the object found, or null when nobody listens.
		/// </summary>
		protected object OnObjectSearch(string name)
		{
			if(ObjectSearch==null)
				return null;
			return ObjectSearch(name);
		}
	}
}
