// Stand-in for Sentry.Xamarin: SentryXamarin.Init hands the options on to the served Sentry SDK; events stay on this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sentry.Extensibility;
using Sentry.Protocol.Envelopes;

namespace Sentry
{
	public class SentryXamarinOptions : SentryOptions
	{
		internal bool XamarinFormsIntegration { get; set; }
	}

	public static class SentryXamarinOptionsExtensions
	{
		public static SentryXamarinOptions AddXamarinFormsIntegration(this SentryXamarinOptions options)
		{
			options.XamarinFormsIntegration = true;
			return options;
		}
	}

	public static class SentryXamarin
	{
		/// <summary>
		/// Initializes SentrySdk with the configured options. Nothing is sent over the network:
		/// envelopes go to an in-memory transport (SentryXamarin.Envelopes) unless a transport was set.
		/// </summary>
		public static IDisposable Init(Action<SentryXamarinOptions> configure)
		{
			var options = new SentryXamarinOptions();
			configure?.Invoke(options);
			if (options.Transport == null) options.Transport = Transport;
			// On the phone the SDK's debug output goes to logcat, not the screen.
			if (options.Debug && options.DiagnosticLogger == null) options.DiagnosticLogger = new Sentry.Infrastructure.TraceDiagnosticLogger(options.DiagnosticLevel);
			options.AutoSessionTracking = false;
			return SentrySdk.Init(options);
		}

		static readonly LocalTransport Transport = new LocalTransport();

		/// <summary>The last envelopes (events, sessions, transactions) the SDK would have sent.</summary>
		public static IReadOnlyList<Envelope> Envelopes => Transport.Kept;

		sealed class LocalTransport : ITransport
		{
			readonly List<Envelope> _kept = new List<Envelope>();

			public IReadOnlyList<Envelope> Kept { get { lock (_kept) return _kept.ToList(); } }

			public Task SendEnvelopeAsync(Envelope envelope, CancellationToken cancellationToken = default)
			{
				lock (_kept)
				{
					_kept.Add(envelope);
					if (_kept.Count > 100) _kept.RemoveAt(0);
				}
				return Task.CompletedTask;
			}
		}
	}
}
