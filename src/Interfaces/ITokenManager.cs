using System.Threading.Tasks;

namespace CrestronHomeController.Interfaces
{
    /// <summary>
    /// Interface for token management operations
    /// </summary>
    public interface ITokenManager
    {
        /// <summary>
        /// Gets the current valid access token
        /// </summary>
        /// <returns>Valid access token</returns>
        Task<string> GetValidTokenAsync();

        /// <summary>
        /// Checks if the current token is valid
        /// </summary>
        /// <returns>True if token is valid</returns>
        Task<bool> IsTokenValidAsync();

        /// <summary>
        /// Refreshes the access token
        /// </summary>
        /// <returns>Task</returns>
        Task RefreshTokenAsync();

        /// <summary>
        /// Starts the token maintenance cycle
        /// </summary>
        void StartTokenMaintenance();

        /// <summary>
        /// Stops the token maintenance cycle
        /// </summary>
        void StopTokenMaintenance();
    }
}
