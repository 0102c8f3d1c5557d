// Stand-in for Mono.Android: Android.OS.Looper, the UI-thread loop that a host program pumps.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
	/// <summary>
	/// The main (UI) thread loop. Work is posted from any thread; the host program pumps it on
	/// the thread that becomes the main thread (the first one that pumps, or PrepareMainLooper's).
	/// </summary>
	public sealed class Looper
	{
		static readonly object s_lock = new object();
		static Looper s_main;

		readonly object _sync = new object();
		readonly SortedDictionary<(long due, long seq), Action> _queue = new SortedDictionary<(long due, long seq), Action>();
		readonly Stopwatch _clock = Stopwatch.StartNew();
		long _seq;
		bool _quit;

		Looper() { }

		/// <summary>Reported when a posted action throws; the loop goes on. Default: printed to stderr.</summary>
		public static event Action<Exception> UnhandledException;

		public static Looper MainLooper
		{
			get { lock (s_lock) { return s_main ??= new Looper(); } }
		}

		/// <summary>Makes the calling thread the main thread.</summary>
		public static void PrepareMainLooper() => MainLooper.Bind();

		public Thread Thread { get; private set; }

		public bool IsCurrentThread => Thread == System.Threading.Thread.CurrentThread;

		public bool IsQuitting { get { lock (_sync) return _quit; } }

		void Bind()
		{
			lock (_sync)
			{
				if (Thread == null || !Thread.IsAlive)
				{
					Thread = System.Threading.Thread.CurrentThread;
				}
				else if (Thread != System.Threading.Thread.CurrentThread)
				{
					throw new InvalidOperationException("The main looper is pumped by another thread.");
				}
			}
			if (!(SynchronizationContext.Current is LooperSynchronizationContext))
			{
				SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
			}
		}

		public void Post(Action action) => PostDelayed(action, TimeSpan.Zero);

		public void PostDelayed(Action action, TimeSpan delay)
		{
			if (action == null) throw new ArgumentNullException(nameof(action));
			lock (_sync)
			{
				var due = _clock.ElapsedTicks + (long)(Math.Max(0, delay.TotalSeconds) * Stopwatch.Frequency);
				_queue.Add((due, _seq++), action);
				Monitor.PulseAll(_sync);
			}
		}

		/// <summary>Runs every action that is due now, including those they post that are due at once.</summary>
		public int RunPending()
		{
			Bind();
			var count = 0;
			while (TryTakeDue(TimeSpan.Zero, out var action))
			{
				Execute(action);
				count++;
			}
			return count;
		}

		/// <summary>Waits up to maxWait for one due action and runs it.</summary>
		public bool RunOnce(TimeSpan maxWait)
		{
			Bind();
			if (!TryTakeDue(maxWait, out var action)) return false;
			Execute(action);
			return true;
		}

		/// <summary>Pumps for the given time (lets timers, devices and delayed work run).</summary>
		public void RunFor(TimeSpan duration)
		{
			var end = _clock.Elapsed + duration;
			while (!IsQuitting)
			{
				var left = end - _clock.Elapsed;
				if (left <= TimeSpan.Zero) break;
				RunOnce(left);
			}
			RunPending();
		}

		/// <summary>Pumps until Quit is called.</summary>
		public void Loop()
		{
			while (!IsQuitting) RunOnce(TimeSpan.FromMilliseconds(100));
		}

		public void Quit()
		{
			lock (_sync) { _quit = true; Monitor.PulseAll(_sync); }
		}

		bool TryTakeDue(TimeSpan maxWait, out Action action)
		{
			var end = _clock.Elapsed + maxWait;
			lock (_sync)
			{
				while (true)
				{
					var now = _clock.ElapsedTicks;
					if (_queue.Count > 0)
					{
						using var e = _queue.GetEnumerator();
						e.MoveNext();
						var first = e.Current;
						if (first.Key.due <= now)
						{
							_queue.Remove(first.Key);
							action = first.Value;
							return true;
						}
					}
					var left = end - _clock.Elapsed;
					if (left <= TimeSpan.Zero || _quit) { action = null; return false; }
					if (_queue.Count > 0)
					{
						using var e = _queue.GetEnumerator();
						e.MoveNext();
						var untilDue = TimeSpan.FromSeconds((double)(e.Current.Key.due - now) / Stopwatch.Frequency);
						if (untilDue < left) left = untilDue;
					}
					Monitor.Wait(_sync, left < TimeSpan.FromMilliseconds(1) ? TimeSpan.FromMilliseconds(1) : left);
				}
			}
		}

		static void Execute(Action action)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				var handler = UnhandledException;
				if (handler != null) handler(ex);
				else Console.Error.WriteLine("[main thread] unhandled exception: " + ex);
			}
		}
	}

	/// <summary>Sends await continuations of the main thread back to the main looper.</summary>
	public sealed class LooperSynchronizationContext : SynchronizationContext
	{
		readonly Looper _looper;

		public LooperSynchronizationContext(Looper looper) { _looper = looper; }

		public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

		public override void Send(SendOrPostCallback d, object state)
		{
			if (_looper.IsCurrentThread) { d(state); return; }
			using var done = new ManualResetEventSlim();
			Exception error = null;
			_looper.Post(() => { try { d(state); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
			done.Wait();
			if (error != null) throw error;
		}

		public override SynchronizationContext CreateCopy() => this;
	}
}
