/*
 * HTTP access for the commands: relative-path GET and POST returning response text, plus a
 * connection check.
 */
using System.Net.Http;

namespace CrestronHomeController.Interfaces
{
    public interface ICrestronHomeClient
    {
        Task<string> GetAsync(string endpoint);
        Task<string> PostAsync(string endpoint, HttpContent? content = null);
        Task<bool> TestConnectionAsync();
    }
}
