/*
 * Enumerations of status codes and categories, each member given an explicit numeric value so that
 * reordering members does not change the stored number.
 */
using System;

namespace BRISALIO.RestApi;

public enum AuthResult : int
{
    Ok = 0,
    EmptyToken = 1,
    ExpiredToken = 2,
    UnknownToken = 3,
    UnknownMachine = 4,
    UnknownAddress = 5,
    InvalidUser = 6,
    ClientBanned = 7,
    Other = 8,
}

public enum LoginResult : int
{
    Success = 0,
    Unauthorized = 1,
    UnknownMachine = 2,
    UnknownAddress = 3,
    LoggedIn = 4,
    Banned = 5,
    Error = 6,
}

/// <summary>
/// Error is 0 here, so an unassigned or default value reads as Error, unlike AuthResult and
/// LoginResult where 0 means success.
/// </summary>
public enum ResetPasswordResult : byte
{
    Error = 0,
    UnknownIP = 1,
    UnknownMachine = 2,
    InvalidEmail = 3,
    UserNotFound = 4,
    Success = 5,
}

public enum TestResult : int
{
    Ok = 0,
    Error = 1,
    InvalidVersion = 2,
    CertificateError = 3,
}

public enum PointType : byte
{
    MainStation = 0,
    Station = 1,
    Junction = 2,
    Stop = 3,
    Other = 4,
}

public enum TimetableStopType : byte
{
    NoStop = 0,
    CommercialStop = 1,
    OtherStop = 2
}

public enum UserRole : byte
{
    Banned = 0,
    AnonymousUser = 1,
    BasicUser = 2,
    Dispatcher = 3,
    Supervisor = 4,
    /// <summary>
    /// Administrator takes 255, the largest value a byte can hold.
    /// </summary>
    SystemManager = 100,
    Administrator = 255,
}

public enum VehicleType : byte
{
    Unknown = 0,
    ElectricLocomotive = 1,
    DieselLocomotive = 2,
    EMU = 3,
    DMU = 4,
    PassengerWagon = 5,
    FreightWagon = 6,
}

/// <summary>
/// Each member is a distinct power of two, so flags combine with bitwise OR; for example
/// PathDiversion | ComputedDelay is 24.
/// </summary>
[Flags]
public enum TrainEventFlags : byte
{
    None = 0,
    ReplacementRecorded = 1,
    ReplacementUnrecorded = 2,
    AuxiliaryPathConnection = 4,
    PathDiversion = 8,
    ComputedDelay = 16,
}
