namespace CrestronHomeController.Models;

/// <summary>
/// Error information that the processor returns with a failed command
/// </summary>
public class ErrorResponse
{
    public int? ErrorSource { get; set; }
    public string ErrorMessage { get; set; }

    /// <summary>
    /// The message, with its source where there is one
    /// </summary>
    public string FormattedErrorMessage =>
        ErrorSource.HasValue ? $"{ErrorMessage} (error source {ErrorSource})" : ErrorMessage;
}
