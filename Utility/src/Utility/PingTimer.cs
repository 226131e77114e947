using System.Timers;

/*
 * PingTimer
 * 
 * This simple class is used to facilitate keeping
 * a device connected to a central server for purposes
 * of updating state
 * ELSATRA.NET devices would simply set some properties
 * and start the timer on themselves.
 *	
 */

namespace Utility
{
	public class PingTimer
	{
		#region constants

		#endregion
		#region fields

		/// <summary>
		/// These fields are static, so every PingTimer shares one interval, URL and timer.
		/// </summary>
		static int minutes = 0;
		static string url = "";
		static System.Timers.Timer timer = new System.Timers.Timer();
		System.Timers.ElapsedEventHandler elapsed;

		#endregion
		#region properties

		public int Minutes
		{
			get { return minutes; }
			// Stores seconds, so the getter returns seconds: setting 5 reads back 300.
			set { minutes = value * 60; }	// convert to seconds
		}

		public string URL
		{
			get { return url; }
			set { url = value; }
		}

		public System.Timers.ElapsedEventHandler Elapsed
		{
			get { return elapsed; }
			set { elapsed = value; }
		}

		#endregion
		#region methods

		public void Start()
		{
			// interval is in milliseconds; the timer started before is released first
			timer.Dispose();
			timer = new System.Timers.Timer(minutes * 1000.0);
			timer.AutoReset = true;
			// The handler is attached only here, so changing Elapsed later has no effect on a
			// running timer.
			timer.Elapsed += elapsed;
			timer.Start();
		}
		#endregion
		#region events and event handlers

		#endregion
	}
}
