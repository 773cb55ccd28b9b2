/*
 * The client's colour themes; each byte value indexes ThemeColors' brush arrays.
 */
namespace BRISALIO.Client.Models;

public enum Theme : byte
{
    Light = 0,
    Gray = 1,
    Dark = 2,
}
