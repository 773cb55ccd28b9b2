namespace BRISALIO.RestApi
{
    /// <summary>
    /// Represents an administrator's request to update a user; null values stay unchanged.
    /// </summary>
    public record UpdateUserRequest(int ID, string? Username, string? Password, string? Email, UserRole? Role)
    {
    }
}
