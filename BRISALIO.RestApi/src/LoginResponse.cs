/*
 * Login reply; ID and Token are nullable, so either may be absent.
 */
using System;

namespace BRISALIO.RestApi
{
    public record LoginResponse(LoginResult Result, int? ID, string Username, string Email, string ServerVersion, UserRole Role, Guid? Token)
    {
    }
}
