// Stand-in for Auth0.OidcClient (Android): signs in through a "sign in as" prompt instead of the browser page and issues local tokens.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using IdentityModel.OidcClient.Results;

namespace Auth0.OidcClient
{
	public class Auth0ClientOptions
	{
		public string Domain { get; set; }
		public string ClientId { get; set; }
		public string Scope { get; set; } = "openid profile email";
	}

	/// <summary>
	/// LoginAsync asks SignInPrompt for an e-mail (the person's part of the sign-in page) and
	/// returns tokens for it: an unsigned JWT id token (sub, email, name), the access token
	/// "token:EMAIL" and the refresh token "refresh:EMAIL". LogoutAsync ends the session.
	/// </summary>
	public class Auth0Client
	{
		static readonly TimeSpan Lifetime = TimeSpan.FromHours(24);

		readonly Auth0ClientOptions _options;
		readonly Activity _activity;

		public Auth0Client(Auth0ClientOptions options, Activity activity)
		{
			_options = options ?? throw new ArgumentNullException(nameof(options));
			_activity = activity;
		}

		/// <summary>
		/// Seam for the host: given the prompt title ("Sign in as" / "Sign up as"), returns the
		/// e-mail to sign in with, or null/empty to cancel. Default: a dialog with an input field
		/// in Android.App.DialogQueue (buttons "Sign in" or "Sign up", and "Cancel").
		/// </summary>
		public static Func<string, CancellationToken, Task<string>> SignInPrompt { get; set; }

		/// <summary>
		/// Makes no request to Domain and opens no browser page, unlike Auth0, which sends the
		/// person to its hosted login page and exchanges the returned code for tokens; of
		/// extraParameters only screen_hint is read, and only to pick the prompt title.
		/// </summary>
		public async Task<LoginResult> LoginAsync(object extraParameters = null, CancellationToken cancellationToken = default)
		{
			var signup = Parameter(extraParameters, "screen_hint") == "signup";
			var title = signup ? "Sign up as" : "Sign in as";
			string email;
			try
			{
				email = await (SignInPrompt ?? DialogPrompt)(title, cancellationToken).ConfigureAwait(false);
			}
			catch (OperationCanceledException)
			{
				return new LoginResult("UserCancel");
			}
			email = email?.Trim();
			if (cancellationToken.IsCancellationRequested || string.IsNullOrEmpty(email)) return new LoginResult("UserCancel");
			if (!email.Contains('@')) return new LoginResult("invalid_request", "Not an e-mail address: " + email);

			var expiration = DateTimeOffset.Now + Lifetime;
			var idToken = IdToken(email);
			var result = new LoginResult();
			Set(result, nameof(LoginResult.IdentityToken), idToken);
			Set(result, nameof(LoginResult.AccessToken), "token:" + email);
			Set(result, nameof(LoginResult.RefreshToken), "refresh:" + email);
			Set(result, nameof(LoginResult.AccessTokenExpiration), expiration);
			Set(result, nameof(LoginResult.AuthenticationTime), (DateTimeOffset?)DateTimeOffset.Now);
			Set(result, nameof(LoginResult.User), new ClaimsPrincipal(new ClaimsIdentity(Claims(email).Select(c => new Claim(c.Key, c.Value.ToString())), "auth0")));
			return result;
		}

		/// <summary>
		/// Returns Success at once and ignores federated and extraParameters, unlike Auth0, which
		/// opens the logout page in the browser.
		/// </summary>
		public Task<BrowserResultType> LogoutAsync(bool federated = false, object extraParameters = null, CancellationToken cancellationToken = default)
		{
			return Task.FromResult(BrowserResultType.Success);
		}

		/// <summary>
		/// Sends nothing to a token endpoint, unlike Auth0: the e-mail is read back out of the
		/// refresh token itself and the same refresh token is returned.
		/// </summary>
		public Task<RefreshTokenResult> RefreshTokenAsync(string refreshToken, object extraParameters = null, CancellationToken cancellationToken = default)
		{
			const string prefix = "refresh:";
			if (refreshToken == null || !refreshToken.StartsWith(prefix, StringComparison.Ordinal) || !refreshToken.Contains('@'))
				return Task.FromResult(new RefreshTokenResult { Error = "invalid_grant", ErrorDescription = "Unknown or invalid refresh token." });
			var email = refreshToken.Substring(prefix.Length);
			var result = new RefreshTokenResult();
			Set(result, nameof(RefreshTokenResult.IdentityToken), IdToken(email));
			Set(result, nameof(RefreshTokenResult.AccessToken), "token:" + email);
			Set(result, nameof(RefreshTokenResult.RefreshToken), refreshToken);
			Set(result, nameof(RefreshTokenResult.ExpiresIn), (int)Lifetime.TotalSeconds);
			Set(result, nameof(RefreshTokenResult.AccessTokenExpiration), DateTimeOffset.Now + Lifetime);
			return Task.FromResult(result);
		}

		Dictionary<string, object> Claims(string email)
		{
			var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			return new Dictionary<string, object>
			{
				["iss"] = "https://" + _options.Domain + "/",
				["aud"] = _options.ClientId,
				["sub"] = "auth0|" + email.ToLowerInvariant(),
				["email"] = email,
				["email_verified"] = true,
				["name"] = email.Split('@')[0],
				["iat"] = now,
				["exp"] = now + (long)Lifetime.TotalSeconds,
			};
		}

		string IdToken(string email)
		{
			static string B64(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
			return B64("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + B64(JsonSerializer.Serialize(Claims(email))) + ".";
		}

		Task<string> DialogPrompt(string title, CancellationToken cancellationToken)
		{
			var tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
			Looper.MainLooper.Post(() => {
				var input = new Android.Widget.EditText(_activity) { Hint = "e-mail" };
				var dialog = new AlertDialog.Builder(_activity)
					.SetTitle(title)
					.SetMessage(_options.Domain)
					.SetView(input)
					.SetPositiveButton(title == "Sign up as" ? "Sign up" : "Sign in", (s, e) => tcs.TrySetResult(input.Text))
					.SetNegativeButton("Cancel", (s, e) => tcs.TrySetResult(null))
					.Show();
				cancellationToken.Register(() => Looper.MainLooper.Post(() => { tcs.TrySetCanceled(); dialog.Dismiss(); }));
			});
			return tcs.Task;
		}

		static string Parameter(object parameters, string name) =>
			parameters?.GetType().GetProperty(name)?.GetValue(parameters)?.ToString();

		static void Set(object target, string property, object value) =>
			target.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance).GetSetMethod(true).Invoke(target, new[] { value });
	}
}
