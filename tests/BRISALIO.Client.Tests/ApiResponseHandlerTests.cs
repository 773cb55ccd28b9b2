/*
 * Tests how ApiResponseHandler<T> turns an HTTP response into an ApiResponse, status code, message
 * and result. A JSON error body supplies the message, other bodies fall back on the status code,
 * and ShouldLoginAgain is expected true for Unauthorized, LoggedOut and Banned but false for
 * missing rights or a connection error.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using BRISALIO.Client;

public class ApiResponseHandlerTests
{
    /// <summary>
    /// The reason phrase is the status name and the body is UTF-8 JSON, so each test varies only
    /// the status and the body.
    /// </summary>
    private static HttpResponseMessage Response(HttpStatusCode status, string body) =>
        new(status) { Content = new StringContent(body, Encoding.UTF8, "application/json"), ReasonPhrase = status.ToString() };

    [Fact]
    public void ReadsTheServersErrorBody()
    {
        var handler = new ApiResponseHandler<bool>(Response(HttpStatusCode.BadRequest,
            """{"success":false,"errorCode":7,"message":"User already exists","data":null}"""));

        Assert.Equal((ApiResponse.Error, HttpStatusCode.BadRequest, "User already exists"), (handler.Response, handler.StatusCode, handler.Message));
        Assert.False(handler.Result);
        Assert.False(handler.ShouldLoginAgain());
    }

    /// <summary>
    /// An empty body, HTML, a JSON object without error fields, and a bare JSON number all count as
    /// no error body, so 401, 403, 502 and 404 map straight to an ApiResponse.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.Unauthorized, "", ApiResponse.Unauthorized)]
    [InlineData(HttpStatusCode.Forbidden, "<html/>", ApiResponse.UnsufficientRights)]
    [InlineData(HttpStatusCode.BadGateway, "{}", ApiResponse.ServerError)]
    [InlineData(HttpStatusCode.NotFound, "1", ApiResponse.Error)]
    public void FallsBackOnTheStatusCodeWithoutAnErrorBody(HttpStatusCode status, string body, ApiResponse expected)
    {
        Assert.Equal(expected, new ApiResponseHandler<bool>(Response(status, body)).Response);
    }

    [Theory]
    [InlineData(ApiResponse.Unauthorized, true)]
    [InlineData(ApiResponse.LoggedOut, true)]
    [InlineData(ApiResponse.Banned, true)]
    [InlineData(ApiResponse.UnsufficientRights, false)]
    [InlineData(ApiResponse.ConnectionError, false)]
    public void ShouldLoginAgainOnlyWhenTheSessionEnded(ApiResponse response, bool expected)
    {
        // Built from an ApiResponse with status OK, so only the response value decides
        // ShouldLoginAgain.
        IApiResponseHandler handler = new ApiResponseHandler<bool>(response, HttpStatusCode.OK, false);

        Assert.Equal(expected, handler.ShouldLoginAgain());
    }
}
