namespace BRISALIO.RestApi
{
    /// <summary>
    /// Represents a password reset request from client and its associated Hardware ID.
    /// </summary>
    public record PasswordResetRequest(string MachineID, string Email)
    {
    }
}
