namespace BRISALIO.RestApi
{
    /// <summary>
    /// Represents an administrator's request to create a user.
    /// </summary>
    public record CreateUserRequest(string Username, string Password, string Email, UserRole Role)
    {
    }
}
