namespace BRISALIO.RestApi
{
    /// <summary>
    /// Represents the server's answer to the client's handshake.
    /// </summary>
    public record Handshake(string Version, string? ClientVersion, bool AllowRegister)
    {
    }
}
