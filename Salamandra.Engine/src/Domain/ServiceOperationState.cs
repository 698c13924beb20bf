namespace Salamandra.Engine.Domain
{
    /// <summary>
    /// Result of a service operation: successful until an error is recorded.
    /// </summary>
    public class ServiceOperationState
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public Exception? Exception { get; set; }

        public ServiceOperationState()
        {
            Success = true;
            Message = string.Empty;
            Exception = null;
        }
    }
}
