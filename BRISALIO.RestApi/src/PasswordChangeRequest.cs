namespace BRISALIO.RestApi
{
    /// <summary>
    /// Represents a request to change the password of the logged-in user.
    /// </summary>
    public record PasswordChangeRequest(string Password)
    {
    }
}
