/*
 * Wraps every reply in one shape. The first constructor marks success with error code 0 and a
 * payload. The second marks failure with the caller's code and no payload.
 */
namespace BRISALIO.RestApi
{
    /// <summary>
    /// Represents a standard API response message with optional data payload.
    /// </summary>
    /// <typeparam name="T">The type of the data payload</typeparam>
    public record ApiResponseMessage<T> where T : class
    {
        public ApiResponseMessage(string message, T data)
        {
            Success = true;
            ErrorCode = 0;
            Message = message;
            Data = data;
        }

        public ApiResponseMessage(int errorCode, string message)
        {
            Success = false;
            ErrorCode = errorCode;
            Message = message;
            // Null is allowed here because T is limited to reference types.
            Data = null;
        }

        public bool Success { get; init; }
        public int ErrorCode { get; init; }
        public string Message { get; init; }
        public T Data { get; init; }
    }
}
