// Stand-in for Plugin.SimpleAudioPlayer: loads a sound, and playing prints "[audio] playing <name>"; the sound plays for the length its MP3 header gives.
using System;
using System.Diagnostics;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer : IDisposable
    {
        bool IsPlaying { get; }
        bool Loop { get; set; }
        double Volume { get; set; }
        bool Load(Stream audioStream);
        void Play();
        void Seek(double position);
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new SimpleAudioPlayerImplementation();
    }

    class SimpleAudioPlayerImplementation : ISimpleAudioPlayer
    {
        static readonly int[] Mpeg1Layer3Kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 0 };
        static readonly int[] Mpeg2Layer3Kbps = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160, 0 };

        string _name;
        byte[] _data;
        double _position;
        readonly Stopwatch _clock = new Stopwatch();
        double _volume = 0.5;

        public bool Loop { get; set; }

        public double Volume
        {
            get => _volume;
            set => _volume = Math.Max(0, Math.Min(1, value));
        }

        public double Duration { get; private set; }

        /// <summary>
        /// The position comes from a stopwatch over the MP3 length that Mp3Seconds estimates, not
        /// from a player as in the plugin, so a file with no MPEG layer III frame counts as zero
        /// seconds and stops at once.
        /// </summary>
        double CurrentPosition
        {
            get
            {
                if (!_clock.IsRunning)
                    return _position;
                var at = _position + _clock.Elapsed.TotalSeconds;
                if (Duration <= 0)
                {
                    _clock.Reset();
                    return 0;
                }
                if (Loop)
                    return at % Duration;
                if (at >= Duration)
                {
                    _clock.Reset();
                    _position = Duration;
                }
                return Math.Min(at, Duration);
            }
        }

        public bool IsPlaying
        {
            get
            {
                _ = CurrentPosition;
                return _clock.IsRunning;
            }
        }

        public bool Load(Stream audioStream)
        {
            if (audioStream == null)
                return false;
            using var copy = new MemoryStream();
            audioStream.CopyTo(copy);
            _data = copy.ToArray();
            _name = (audioStream as FileStream)?.Name is string path ? Path.GetFileName(path) : $"sound of {_data.Length} bytes";
            Duration = Mp3Seconds(_data);
            _clock.Reset();
            _position = 0;
            return true;
        }

        /// <summary>
        /// Only prints the sound's name and starts the clock, whereas the plugin plays the audio
        /// through the platform's media player.
        /// </summary>
        public void Play()
        {
            if (_data == null)
                return;
            if (_position >= Duration)
                _position = 0;
            Console.WriteLine($"[audio] playing {_name}");
            _clock.Restart();
        }

        public void Seek(double position)
        {
            var playing = IsPlaying;
            _position = Math.Max(0, Math.Min(position, Duration));
            if (playing)
                _clock.Restart();
        }

        public void Dispose()
        {
            _clock.Reset();
            _data = null;
        }

        // Length of an MP3 from its first frame's bit rate (after any ID3v2 tag), or 0 when no frame is found.
        static double Mp3Seconds(byte[] data)
        {
            int start = 0;
            if (data.Length > 10 && data[0] == 'I' && data[1] == 'D' && data[2] == '3')
                start = 10 + ((data[6] & 0x7f) << 21 | (data[7] & 0x7f) << 14 | (data[8] & 0x7f) << 7 | (data[9] & 0x7f));
            for (int i = start; i + 3 < data.Length; i++)
            {
                if (data[i] != 0xFF || (data[i + 1] & 0xE0) != 0xE0)
                    continue;
                int version = (data[i + 1] >> 3) & 3;   // 3 = MPEG-1, 2 = MPEG-2, 0 = MPEG-2.5
                int layer = (data[i + 1] >> 1) & 3;     // 1 = layer III
                int index = (data[i + 2] >> 4) & 0xF;
                if (version == 1 || layer != 1)
                    continue;
                int kbps = version == 3 ? Mpeg1Layer3Kbps[index] : Mpeg2Layer3Kbps[index];
                if (kbps == 0)
                    continue;
                return (data.Length - i) * 8.0 / (kbps * 1000.0);
            }
            return 0;
        }
    }
}
