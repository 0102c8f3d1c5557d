// Stand-in for Sentry.Xamarin: SentryXamarin.Init hands the options on to the served Sentry SDK; nothing is sent.
using System;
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
		/// envelopes go to a transport that drops them unless a transport was set.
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

		sealed class LocalTransport : ITransport
		{
			public Task SendEnvelopeAsync(Envelope envelope, CancellationToken cancellationToken = default) => Task.CompletedTask;
		}
	}
}
