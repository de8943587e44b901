namespace CrestronHomeController.Interfaces
{
    /// <summary>
    /// Represents a command that can be executed asynchronously
    /// </summary>
    /// <typeparam name="TResult">The type of result returned by the command</typeparam>
    public interface ICommand<TResult>
    {
        /// <summary>
        /// Executes the command asynchronously
        /// </summary>
        /// <returns>The result of the command execution</returns>
        Task<TResult> ExecuteAsync();
    }

    /// <summary>
    /// Represents a command that can be executed asynchronously without returning a result
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Executes the command asynchronously
        /// </summary>
        Task ExecuteAsync();
    }
}
