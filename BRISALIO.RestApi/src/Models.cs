/*
 * Holds the records and numeric codes that the service and its clients exchange; nothing here has
 * logic. Most enums are byte-backed, and many set their values explicitly, so the numbers stay
 * fixed.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BRISALIO.RestApi
{
	public record UserRecord(int ID, string Username, string Email, UserRole Role);
	/// <summary>
	/// Запись архива для передачи по REST.
	/// </summary>
	/// <param name="Start">
	/// Начало интервала архива.
	/// </param>
	/// <param name="End">
	/// Окончание интервала....
	/// </param>
	/// <param name="Stations">
	/// Список станций...
	/// </param>
	public record ArchiveRequest(DateTime Start, DateTime End, List<int> Stations);

#region Enums
	public enum AccessLogType : byte
	{
		/// <summary>
		/// LoginSuccess = 100 splits the values: DataDownloaded is 0 and DataUpdated is 1, then the
		/// rest count up from 100, so UserPasswordForgotten is 111.
		/// </summary>
		DataDownloaded, DataUpdated, LoginSuccess = 100, LoginUnauthorized, LoginUnknownMachine, LoginUnknownAddress,
		LoginLoggedIn, LoginBanned, UserCreated, UserDeleted, UserUpdated, UserPasswordChanged, UserRegistered,
		UserPasswordForgotten
	}
	public enum ApiResponse : byte
	{
		Ok = 0,
		BadRequest = 1,
		Unauthorized = 2,
		LoggedOut = 3,
		Banned = 4,
		UnsufficientRights = 5,
		ServerError = 6,
		Error = 7,
		Inactive = 8,
		/// <summary>
		/// 255 is the highest byte value, far from the server codes 0 to 8.
		/// </summary>
		ConnectionError = 255
	}
	public enum RegisterResult
	{
		/// <summary>
		/// Unlike the other enums, this one is int-backed and counts from Success as 0 to Error as
		/// 10.
		/// </summary>
		Success, RegistrationsClosed, UnknownMachine, UnknownAddress, UsernameTooShort, PasswordTooShort, InvalidEmail,
		EmailExists, UsernameExists, PasswordSameAsUsername, Error
	}
	public enum TrainEventType : byte
	{
		Revoke = 0,
		Creation = 1,
		CrewChange = 2,
		Arrival = 3,
		Departure = 4,
		Transit = 5,
		Return = 6,
		Cancellation = 7,
		ExpectedCreation = 8
	}
#endregion
}
