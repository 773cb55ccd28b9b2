/*
 * Holds a Sentry event ID, a time and an API response together as one read-only value.
 */
namespace BRISALIO.Client
{
    using Sentry;
    using System;
    using BRISALIO.Client.Localization;
    using BRISALIO.RestApi;

    internal struct ServerErrorLog(SentryId eventId, DateTime time, ApiResponse response)
    {
        public readonly SentryId EventId = eventId;
        public readonly DateTime Time = time;
        public readonly ApiResponse Response = response;
    }
}
