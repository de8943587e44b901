/*
 * Holds the auth key that logging in to the processor returns, and logs in again when the key is
 * missing or ten minutes old. GetValidTokenAsync reuses a fresh key and otherwise logs in under a
 * one-at-a-time lock. A maintenance timer also logs in every ten minutes until it is stopped.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CrestronHomeController.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace CrestronHomeController.Services
{
    /// <summary>
    /// Logs in to the processor for an auth key and keeps it fresh
    /// </summary>
    public class TokenManager : ITokenManager
    {
        // The period at which the older Client renews its key
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromMinutes(10);

        private readonly ICrestronHomeClient _client;
        private readonly ILogger _logger;
        /// <summary>
        /// Guards LoginAsync, so timed renewals and on-demand logins never run at the same time.
        /// </summary>
        private readonly SemaphoreSlim _loginLock = new(1, 1);
        private string _authKey;
        private DateTime _authKeyTakenAt;
        private PeriodicTimer _maintenanceTimer;

        /// <param name="client">A client that sends the auth token on login</param>
        /// <param name="logger">Logger instance</param>
        /// <param name="authToken">The auth token; the client sends it on login</param>
        public TokenManager(ICrestronHomeClient client, ILogger logger, string authToken)
        {
            _client = client;
            _logger = logger.ForContext<TokenManager>();
        }

        public async Task<string> GetValidTokenAsync()
        {
            // This is the fast path without the lock. The check is repeated inside the lock
            // because a caller that waited may find a key another caller just got. The result is
            // null when login failed.
            if (await IsTokenValidAsync()) return _authKey;

            // Calls that overlap wait here and share the one login
            await _loginLock.WaitAsync();
            try
            {
                if (!await IsTokenValidAsync()) await LoginAsync();
                return _authKey;
            }
            finally
            {
                _loginLock.Release();
            }
        }

        public Task<bool> IsTokenValidAsync()
        {
            // Valid means non-empty and under ten minutes old: a key taken 9 minutes 59 seconds
            // ago passes, one taken exactly 10 minutes ago does not.
            return Task.FromResult(!string.IsNullOrEmpty(_authKey) && DateTime.UtcNow - _authKeyTakenAt < TokenLifetime);
        }

        /// <summary>
        /// Logs in even when the held key is still valid.
        /// </summary>
        public async Task RefreshTokenAsync()
        {
            await _loginLock.WaitAsync();
            try
            {
                await LoginAsync();
            }
            finally
            {
                _loginLock.Release();
            }
        }

        /// <summary>
        /// A failed request throws to the caller. An unreadable answer or a missing authkey
        /// property stores null, which replaces any earlier key, so the next GetValidTokenAsync
        /// logs in again.
        /// </summary>
        private async Task LoginAsync()
        {
            var data = await _client.GetAsync("login");
            string authKey = null;

            try
            {
                authKey = string.IsNullOrEmpty(data) ? null : JObject.Parse(data).Value<string>("authkey");
            }
            catch (JsonException ex)
            {
                _logger.Error(ex, "Unable to read the login answer");
            }

            _authKeyTakenAt = DateTime.UtcNow;
            _authKey = authKey;

            if (string.IsNullOrEmpty(authKey))
            {
                _logger.Error("Login gave no auth key");
                return;
            }

            _logger.Debug("Auth key refreshed");
        }

        /// <summary>
        /// The first renewal comes ten minutes after the start; StopTokenMaintenance disposes the
        /// timer, which ends the loop.
        /// </summary>
        public void StartTokenMaintenance()
        {
            StopTokenMaintenance();
            var timer = _maintenanceTimer = new PeriodicTimer(TokenLifetime);

            Task.Run(async () =>
            {
                while (await timer.WaitForNextTickAsync())
                {
                    await RefreshTokenAsync();
                }
            });
        }

        public void StopTokenMaintenance()
        {
            _maintenanceTimer?.Dispose();
            _maintenanceTimer = null;
        }
    }
}
