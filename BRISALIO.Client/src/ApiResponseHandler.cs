using System.Net;
using System.Net.Http;
using System.Text.Json;

namespace BRISALIO.Client;

public delegate void LoggedOutEventHandler(IApiResponseHandler handler);

public delegate void OnlineChangedEventHandler(bool online);

public interface IApiResponseHandler
{
    ApiResponse Response { get; }
    HttpStatusCode StatusCode { get; }
    string? Message { get; }

    /// <summary>
    /// True where the server ended the session, so the user has to log in again.
    /// </summary>
    bool ShouldLoginAgain();
}

/// <summary>
/// The outcome of a server call: its result, or the error the server answered with.
/// </summary>
public class ApiResponseHandler<T> : IApiResponseHandler
{
    private record ErrorBody(int ErrorCode, string? Message);

    public T Result { get; }
    public ApiResponse Response { get; }
    public HttpStatusCode StatusCode { get; }
    public string? Message { get; }

    public ApiResponseHandler(T result)
        : this(ApiResponse.Ok, HttpStatusCode.OK, result)
    {
    }

    public ApiResponseHandler(ApiResponse response, HttpStatusCode statusCode, T result)
    {
        Response = response;
        StatusCode = statusCode;
        Result = result;
    }

    /// <summary>
    /// Reads an unsuccessful response: its ApiResponseMessage body, or where the body is not one, its status code.
    /// </summary>
    public ApiResponseHandler(HttpResponseMessage response)
    {
        StatusCode = response.StatusCode;
        Result = default!;
        try
        {
            var body = JsonSerializer.Deserialize<ErrorBody>(response.Content.ReadAsStream(), JsonSerializerOptions.Web);
            if (body?.Message != null && body.ErrorCode != 0)
            {
                Response = (ApiResponse)body.ErrorCode;
                Message = body.Message;
                return;
            }
        }
        catch (JsonException)
        {
        }

        Response = StatusCode switch
        {
            HttpStatusCode.BadRequest => ApiResponse.BadRequest,
            HttpStatusCode.Unauthorized => ApiResponse.Unauthorized,
            HttpStatusCode.Forbidden => ApiResponse.UnsufficientRights,
            >= HttpStatusCode.InternalServerError => ApiResponse.ServerError,
            _ => ApiResponse.Error,
        };
        Message = response.ReasonPhrase;
    }

    public static ApiResponseHandler<T> Inactive() => new(ApiResponse.Inactive, default, default!);

    public bool ShouldLoginAgain() => Response is ApiResponse.Unauthorized or ApiResponse.LoggedOut or ApiResponse.Banned;
}
