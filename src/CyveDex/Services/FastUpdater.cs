using System.Threading;

namespace CyveDex.Services
{
	/// <summary>
	/// The fast updater: raises Update every UpdateRate seconds, on a timer thread, from its
	/// first use on.
	/// </summary>
	public class FastUpdater
	{
		/// <summary>
		/// The time between ticks, in seconds.
		/// </summary>
		public const double UpdateRate = 0.1;

		/// <summary>
		/// Raised on each tick.
		/// </summary>
		public static event Updater.UpdateEventHandler Update;

		private static Timer timer = new Timer(new TimerCallback(Tick), null, 0, (int)(UpdateRate * 1000));

		private static void Tick(object state)
		{
			Updater.UpdateEventHandler update = Update;
			if(update!=null)
				update();
		}
	}
}
