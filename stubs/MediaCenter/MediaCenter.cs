// Stand-in for the Windows Media Center host API (Microsoft.MediaCenter, Microsoft.MediaCenter.Hosting,
// Microsoft.MediaCenter.UI), which exists only inside Windows Media Center. It holds only the members the
// CyteVio add-in calls. Playback is not real: the host prints what it was asked to play.
using System;
using System.Collections.Generic;

namespace Microsoft.MediaCenter
{
    public enum MediaType
    {
        Audio,
        Video
    }

    public class MediaCenterEnvironment
    {
        private Dictionary<string, object> capabilities = new Dictionary<string, object>();

        /// <summary>What this Media Center session can do; "Console" is true on the PC itself, false on an extender.</summary>
        public Dictionary<string, object> Capabilities
        {
            get { return capabilities; }
        }

        /// <summary>Prints the request on the host's output, where a try can see it.</summary>
        public bool PlayMedia(MediaType mediaType, object media, bool addToQueue)
        {
            Console.WriteLine("PlayMedia: {0} {1} (addToQueue={2})", mediaType, media, addToQueue);
            return true;
        }
    }
}

namespace Microsoft.MediaCenter.Hosting
{
    public class AddInHost
    {
        private MediaCenterEnvironment mediaCenterEnvironment;

        public AddInHost(MediaCenterEnvironment mediaCenterEnvironment)
        {
            this.mediaCenterEnvironment = mediaCenterEnvironment;
        }

        public MediaCenterEnvironment MediaCenterEnvironment
        {
            get { return mediaCenterEnvironment; }
        }
    }

    public interface IAddInModule
    {
        void Initialize(Dictionary<string, object> appInfo, Dictionary<string, object> entryPointInfo);
        void Uninitialize();
    }

    public interface IAddInEntryPoint
    {
        void Launch(AddInHost host);
    }
}

namespace Microsoft.MediaCenter.UI
{
    public class ModelItem
    {
    }

    /// <summary>Raises Tick every Interval milliseconds once started (on a pool thread here).</summary>
    public class Timer
    {
        private System.Threading.Timer timer;
        private int interval = 1000;

        public event EventHandler Tick;

        public int Interval
        {
            get { return interval; }
            set { interval = value; }
        }

        public void Start()
        {
            timer = new System.Threading.Timer(delegate
            {
                EventHandler tick = Tick;
                if (tick != null)
                    tick(this, EventArgs.Empty);
            }, null, interval, interval);
        }
    }
}
