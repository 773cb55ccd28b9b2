namespace BRISALIO.RestApi
{
    /// <summary>
    /// Represents a registration request of a new user.
    /// </summary>
    public record RegisterRequest(string Username, string Password, string Email)
    {
    }
}
