/*
 * Login request; PreviousToken is nullable, so it may be left out.
 */
using System;

namespace BRISALIO.RestApi
{
    public record LoginRequest(string Username, string Password, string Server, string MachineID, Guid? PreviousToken)
    {
    }
}
