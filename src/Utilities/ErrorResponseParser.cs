using CrestronHomeController.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CrestronHomeController.Utilities
{
    /// <summary>
    /// Utility class for parsing error responses from the Crestron Home Controller API
    /// </summary>
    public static class ErrorResponseParser
    {
        /// <summary>
        /// Attempts to parse error information from a JSON response
        /// </summary>
        /// <param name="jsonData">The JSON response data</param>
        /// <returns>Parsed error response or null if no error found</returns>
        public static ErrorResponse TryParseError(string jsonData)
        {
            if (string.IsNullOrEmpty(jsonData))
                return null;

            try
            {
                var jsonObject = JObject.Parse(jsonData);

                // Check for error properties
                var errorSource = jsonObject.Value<int?>("errorSource");
                var errorMessage = jsonObject.Value<string>("errorMessage");

                if (errorSource.HasValue || !string.IsNullOrEmpty(errorMessage))
                {
                    return new ErrorResponse
                    {
                        ErrorSource = errorSource,
                        ErrorMessage = errorMessage
                    };
                }

                // Check status property
                var status = jsonObject.Value<string>("status");
                if (status == "failure")
                {
                    return new ErrorResponse
                    {
                        ErrorMessage = errorMessage
                    };
                }

                return null;
            }
            catch (JsonException)
            {
                // If JSON parsing fails, return null
                return null;
            }
        }

        /// <summary>
        /// Attempts to parse error information from a JObject
        /// </summary>
        /// <param name="jsonObject">The JSON object to parse</param>
        /// <returns>Parsed error response or null if no error found</returns>
        public static ErrorResponse TryParseError(JObject jsonObject)
        {
            if (jsonObject == null)
                return null;

            // Check for error properties
            var errorSource = jsonObject.Value<int?>("errorSource");
            var errorMessage = jsonObject.Value<string>("errorMessage");

            if (errorSource.HasValue || !string.IsNullOrEmpty(errorMessage))
            {
                return new ErrorResponse
                {
                    ErrorSource = errorSource,
                    ErrorMessage = errorMessage
                };
            }

            // Check status property
            var status = jsonObject.Value<string>("status");
            if (status == "failure")
            {
                return new ErrorResponse
                {
                    ErrorMessage = errorMessage
                };
            }

            return null;
        }
    }
}
