// Stand-in for SharePodLib's device notifications: watches the folder named by IPOD_ROOT.
using System.ComponentModel;
using System.Threading;

namespace SharePodLib
{
    public delegate void IPodConnectedEventHandler(IPod iPod);

    public delegate void IPodDisconnectedEventHandler(string target);

    /// <summary>
    /// Raises IPodConnected when the device folder appears and IPodDisconnected when it goes,
    /// on the thread that created the watcher (through its SynchronizationContext). It stops
    /// when its container, such as a form's components, is disposed.
    /// </summary>
    public class DeviceWatcher : Component
    {
        private readonly SynchronizationContext _context;
        private readonly Timer _timer;
        private string _connectedRoot;
        private bool _disposed;

        public event IPodConnectedEventHandler IPodConnected;
        public event IPodDisconnectedEventHandler IPodDisconnected;

        public DeviceWatcher(IContainer container)
        {
            container.Add(this);
            _context = SynchronizationContext.Current ?? new SynchronizationContext();
            _connectedRoot = IPod.DeviceRoot();
            _timer = new Timer(Poll, null, 1000, 1000);
        }

        private void Poll(object state)
        {
            lock (_timer)
            {
                string root = IPod.DeviceRoot();
                if (root == _connectedRoot)
                    return;
                string previous = _connectedRoot;
                _connectedRoot = root;
                _context.Post(delegate
                {
                    if (_disposed)
                        return;
                    if (previous != null && IPodDisconnected != null)
                        IPodDisconnected(previous);
                    if (root != null && IPodConnected != null)
                        IPodConnected(IPod.GetConnectedIPod());
                }, null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            _disposed = true;
            _timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
