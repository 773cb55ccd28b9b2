/*
 * Reads trains, train events, timetable stops and dispatchers from a binary stream as extension
 * methods on BinaryReader. Each record begins with one flags byte, and GetFlag with an index picks
 * out the presence bit for each optional field, so only flagged fields are read. The stream
 * carries no field markers, so every read must follow the writer's exact order and widths.
 * ReadTrain reads its nested lists by calling ReadEvent and ReadTimetableStop. It passes the
 * train's ID to each event and fills missing stop categories from earlier data.
 */
using System;
using System.IO;
using BRISALIO.Client.Models;
using BRISALIO.RestApi;

namespace BRISALIO.Client.Serializers
{
    internal static class BinaryDeserializer
    {
        public static Train ReadTrain(this BinaryReader reader)
        {
            // The flags byte is read first because the later reads depend on it; a flag that does
            // not match the writer shifts every following read.
            byte flags = reader.ReadByte();
            bool hasCategory = flags.GetFlag(0);
            bool hasMaxSpeed = flags.GetFlag(1);
            bool hasLength = flags.GetFlag(2);
            bool hasWeight = flags.GetFlag(3);
            bool hasVelocity = flags.GetFlag(4);

            // Object initializers run in written order, so the ID, the 16-byte GUID, the number
            // and then the optional category are consumed in that sequence; an absent category
            // becomes an empty string.
            Train train = new()
            {
                ID = reader.ReadUInt64(),
                RunID = new Guid(reader.ReadBytes(16)),
                Number = reader.ReadString(),
                Category = hasCategory ? reader.ReadString() : string.Empty
            };

            if (hasMaxSpeed)
                train.MaxSpeed = reader.ReadUInt16();

            // Velocity is the only optional field here reset to 0 when absent; MaxSpeed, Length
            // and Weight keep whatever Train initializes them to.
            if (hasVelocity)
                train.Velocity = reader.ReadInt16();
            else
                train.Velocity = 0;

            if (hasLength)
                train.Length = reader.ReadUInt16();

            if (hasWeight)
                train.Weight = reader.ReadUInt16();

            train.LocoType = reader.ReadString();

            // Counts are UInt16, so a train holds at most 65535 events or stops; each event
            // receives train.ID as its fallback owner.
            ushort eventCount = reader.ReadUInt16();
            for (int i = 0; i < eventCount; i++)
                train.Events.Add(reader.ReadEvent(train.ID));

            ushort timetableStopCount = reader.ReadUInt16();
            // Stops without their own category inherit the last explicit stop category, or the
            // train's category before any appears: train "X" with stops [none, "A", none] yields
            // "X", "A", "A".
            string? previousCategory = null;
            for (int i = 0; i < timetableStopCount; i++)
            {
                TimetableStop stop = reader.ReadTimetableStop(out bool stopHasCategory);

                if (stopHasCategory)
                    previousCategory = stop.Category;
                else
                    stop.Category = previousCategory ?? train.Category;

                train.TimetableStops.Add(stop);
            }

            return train;
        }

        /// <summary>
        /// The trainID argument is used only when the event's own train-ID flag is clear; if
        /// neither is present, TrainID keeps its default.
        /// </summary>
        public static TrainEvent ReadEvent(this BinaryReader reader, ulong? trainID = null)
        {
            byte flags = reader.ReadByte();
            bool hasStationID = flags.GetFlag(0);
            bool hasDelay = flags.GetFlag(1);
            bool hasData = flags.GetFlag(2);
            bool hasPlayer = flags.GetFlag(3);
            bool hasChainedEvent = flags.GetFlag(4);
            bool isRevoked = flags.GetFlag(5);
            bool hasTrainID = flags.GetFlag(6);

            TrainEvent trainEvent = new();

            trainEvent.ID = reader.ReadUInt64();

            if (hasStationID)
                trainEvent.StationID = reader.ReadInt32();

            if (hasDelay)
                trainEvent.Delay = reader.ReadInt16();

            // Both times are rebuilt from raw tick counts, so the resulting DateTime has Kind
            // Unspecified.
            trainEvent.Time = new DateTime(reader.ReadInt64());
            trainEvent.Timestamp = new DateTime(reader.ReadInt64());

            trainEvent.Type = (TrainEventType)reader.ReadByte();
            trainEvent.Flags = (TrainEventFlags)reader.ReadByte();

            if (hasData)
                trainEvent.Data = reader.ReadString();

            if (hasPlayer)
                trainEvent.Player = new Player(reader.ReadString(), reader.ReadString(), reader.ReadString());

            if (hasChainedEvent)
                trainEvent.ChainedEvent = reader.ReadUInt64();

            if (hasTrainID)
                trainEvent.TrainID = reader.ReadUInt64();
            else if (trainID.HasValue)
                trainEvent.TrainID = trainID.Value;

            // Revocation is carried only by the flag bit, so no bytes are read for it.
            trainEvent.IsRevoked = isRevoked;

            return trainEvent;
        }

        /// <summary>
        /// hasCategory is returned so the caller can tell an absent category from a present one and
        /// apply inheritance.
        /// </summary>
        public static TimetableStop ReadTimetableStop(this BinaryReader reader, out bool hasCategory)
        {
            byte flags = reader.ReadByte();
            bool hasArrival = flags.GetFlag(0);
            bool hasDeparture = flags.GetFlag(1);
            hasCategory = flags.GetFlag(2);
            bool hasPlatform = flags.GetFlag(3);
            bool hasTrack = flags.GetFlag(4);
            bool hasLine = flags.GetFlag(5);
            bool hasStationName = flags.GetFlag(6);

            // StopType and StationID are always present and come right after the flags byte.
            TimetableStop stop = new()
            {
                StopType = (TimetableStopType)reader.ReadByte(),
                StationID = reader.ReadInt32(),
            };

            if (hasCategory)
                stop.Category = reader.ReadString();

            if (hasArrival)
                stop.Arrival = new DateTime(reader.ReadInt64());

            if (hasDeparture)
                stop.Departure = new DateTime(reader.ReadInt64());

            if (hasPlatform)
                stop.Platform = reader.ReadString();

            if (hasTrack)
                stop.Track = reader.ReadInt32();

            if (hasLine)
                stop.Line = reader.ReadInt32();

            if (hasStationName)
                stop.StationName = reader.ReadString();

            return stop;
        }

        public static Dispatcher ReadDispatcher(this BinaryReader reader)
        {
            // Only the first flag of this byte is used; the fields after FullName are always read.
            bool hasFullName = reader.ReadByte().GetFlag(0);

            return new Dispatcher()
            {
                ID = reader.ReadUInt64(),
                SteamID = reader.ReadString(),
                Username = reader.ReadString(),
                FullName = hasFullName ? reader.ReadString() : null,
                StationID = reader.ReadInt32(),
                ShiftStart = new DateTime(reader.ReadInt64()),
                ShiftStartUTC = new DateTime(reader.ReadInt64())
            };
        }
    }
}
