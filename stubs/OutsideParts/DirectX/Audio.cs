// Stand-in for DirectX audio playback (Microsoft.DirectX.AudioVideoPlayback). There is no sound
// device here: the file is checked and timed through TagLibSharp, and the position follows the clock.
using System;
using System.Diagnostics;
using System.Threading;

namespace Microsoft.DirectX
{
    public class DirectXException : Exception
    {
        public DirectXException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}

namespace Microsoft.DirectX.AudioVideoPlayback
{
    public enum SeekPositionFlags
    {
        AbsolutePositioning,
        SeekToKeyFrame
    }

    public class Audio : IDisposable
    {
        private readonly SynchronizationContext _context;
        private readonly Stopwatch _clock = new Stopwatch();
        private readonly Timer _endTimer;
        private double _startPosition;

        /// <summary>
        /// Ending is raised on the thread that created the Audio when the position reaches Duration.
        /// </summary>
        public event EventHandler Ending;

        public Audio(string fileName)
        {
            try
            {
                using (TagLib.File file = TagLib.File.Create(fileName))
                {
                    if ((file.Properties.MediaTypes & TagLib.MediaTypes.Audio) == 0)
                        throw new TagLib.UnsupportedFormatException("No audio stream.");
                    Duration = file.Properties.Duration.TotalSeconds;
                }
            }
            catch (Exception e)
            {
                throw new DirectXException("Error in the application.", e);
            }
            _context = SynchronizationContext.Current ?? new SynchronizationContext();
            _endTimer = new Timer(CheckEnd, null, 100, 100);
        }

        /// <summary>
        /// In seconds.
        /// </summary>
        public double Duration { get; private set; }

        /// <summary>
        /// In seconds, never past Duration.
        /// </summary>
        public double CurrentPosition
        {
            get { return Math.Min(_startPosition + _clock.Elapsed.TotalSeconds, Duration); }
        }

        public void Play()
        {
            _clock.Start();
        }

        public void Pause()
        {
            _startPosition = CurrentPosition;
            _clock.Reset();
        }

        public void Stop()
        {
            _startPosition = 0;
            _clock.Reset();
        }

        /// <summary>
        /// The value is in 100-nanosecond units.
        /// </summary>
        public void SeekCurrentPosition(double value, SeekPositionFlags flags)
        {
            _startPosition = Math.Max(0, Math.Min(value / 10000000, Duration));
            if (_clock.IsRunning)
                _clock.Restart();
        }

        private void CheckEnd(object state)
        {
            lock (_clock)
            {
                if (!_clock.IsRunning || CurrentPosition < Duration)
                    return;
                Pause();
            }
            _context.Post(delegate
            {
                if (Ending != null)
                    Ending(this, EventArgs.Empty);
            }, null);
        }

        public void Dispose()
        {
            _endTimer.Dispose();
        }
    }
}
