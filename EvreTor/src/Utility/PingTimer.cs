using System.Timers;

namespace Utility 
{
    /// <summary>
    /// Each instance has its own interval and timer; the URL is static, so all instances share it.
    /// Set Minutes and Elapsed before Start, because Timer rejects an interval of 0.
    /// </summary>
    public class PingTimer
    {
        #region Public Interface
        public void Start()
        {
            timer = new System.Timers.Timer(minutes);
            timer.AutoReset = true;
            timer.Elapsed += elapsed;
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
            timer.Dispose();
        }
        #endregion

        #region Pulbic Properties
        public int Minutes
        {
            get { return minutes; }
            // Stored in milliseconds, and the getter returns that value. Example: 5 is stored as
            // 300000.
            set { minutes = value * 60 * 1000; }
        }

        public string URL
        {
            set { url = value; }
            get { return url; }
        }

        public ElapsedEventHandler Elapsed
        {
            set { elapsed = value; }
            get { return elapsed; }
        }
        #endregion

    #region TimerObjects
        private int minutes = 0;
        private static string url = "";
        private System.Timers.Timer timer = new System.Timers.Timer();
        private ElapsedEventHandler elapsed;
    #endregion
  }

}
