/*
 * Wraps one System.Timers.Timer that repeatedly raises a caller-given Elapsed handler. Minutes,
 * URL and the timer are static, so all instances share them.
 */
namespace Utility.Common
{
    public class PingTimer
    {
        private static int minutes = 0;

        private static string url = "";

        private System.Timers.ElapsedEventHandler elapsed;

        private static System.Timers.Timer timer = new System.Timers.Timer();

        public void Start()
        {
            // Minutes and Elapsed must be set first, because the handler is attached only here. An
            // interval of 0 makes the Timer constructor throw.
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

        public int Minutes
        {
            get
            {
                return minutes;
            }
            set
            {
                // Stores milliseconds, which the getter also returns, so setting 5 stores 300000.
                // Values above 35791 overflow int.
                minutes =  (value * 1000) * 60;
            }
        }

        public string URL
        {
            get
            {
                return url;
            }
            set
            {
                url = value;
            }
        }

        public System.Timers.ElapsedEventHandler Elapsed
        {
            get
            {
                return elapsed;
            }
            set
            {
                elapsed = value;
            }
        }

    }
}
