using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Billiards
{
    /// <summary>
    /// PacketSerializer can serialize lot common types used by Billiards
    /// </summary>
    public class PacketSerializer
    {
        #region Primitive Types

        #region ProxyID Serializers

        /// <summary>
        /// Reads a ProxyID from the packet stream
        /// </summary>
        /// <param name="reader">PacketReader to read from</param>
        public static ProxyID ReadProxyID(PacketReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            // Enum-like values travel as Int32. The cast does not check that the number is a
            // defined member.
            return (ProxyID)reader.ReadInt32();
        }

        /// <summary>
        /// Writes a ProxyID value to the packet stream
        /// </summary>
        /// <param name="value">Value to write</param>
        /// <param name="writer">PacketWriter to write to</param>
        public static void Write(ProxyID value, PacketWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.Write((int)value);
        }

        #endregion

        #region PlayerIndex Serializers

        /// <summary>
        /// Reads a PlayerIndex from the packet stream
        /// </summary>
        /// <param name="reader">PacketReader to read from</param>
        public static PlayerIndex ReadPlayerIndex(PacketReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            return (PlayerIndex)reader.ReadInt32();
        }

        /// <summary>
        /// Writes a PlayerIndex value to the packet stream
        /// </summary>
        /// <param name="value">Value to write</param>
        /// <param name="writer">PacketWriter to write to</param>
        public static void Write(PlayerIndex value, PacketWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.Write((int)value);
        }

        #endregion

        #region BallGroup Serializers

        /// <summary>
        /// Reads a BallGroup from the packet stream
        /// </summary>
        /// <param name="reader">PacketReader to read from</param>
        public static BallGroup ReadBallGroup(PacketReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            return (BallGroup)reader.ReadInt32();
        }

        /// <summary>
        /// Writes a BallGroup value to the packet stream
        /// </summary>
        /// <param name="value">Value to write</param>
        /// <param name="writer">PacketWriter to write to</param>
        public static void Write(BallGroup value, PacketWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.Write((int)value);
        }

        #endregion

        #region MatchStatusType Serializers

        /// <summary>
        /// Reads a MatchStatusType from the packet stream
        /// </summary>
        /// <param name="reader">PacketReader to read from</param>
        public static MatchStatusType ReadMatchStatusType(PacketReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            return (MatchStatusType)reader.ReadInt32();
        }

        /// <summary>
        /// Writes a MatchStatusType value to the packet stream
        /// </summary>
        /// <param name="value">Value to write</param>
        /// <param name="writer">PacketWriter to write to</param>
        public static void Write(MatchStatusType value, PacketWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.Write((int)value);
        }

        #endregion

        #region MatchStateType Serializers

        /// <summary>
        /// Reads a MatchStateType from the packet stream
        /// </summary>
        /// <param name="reader">PacketReader to read from</param>
        public static MatchStateType ReadMatchStateType(PacketReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            return (MatchStateType)reader.ReadInt32();
        }

        /// <summary>
        /// Writes a MatchStateType value to the packet stream
        /// </summary>
        /// <param name="value">Value to write</param>
        /// <param name="writer">PacketWriter to write to</param>
        public static void Write(MatchStateType value, PacketWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.Write((int)value);
        }
        #endregion
        #endregion

        #region Game Defined Type

        /// <summary>
        /// Reads a Coord from the packet stream
        /// </summary>
        /// <param name="reader">PacketReader to read from</param>
        public static Coord ReadCoord(PacketReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            // A Coord is a Vector3 followed by a Quaternion, matching Write(Coord).
            return new Coord
            {
                Pos = reader.ReadVector3(),
                Rot = reader.ReadQuaternion()
            };
        }

        /// <summary>
        /// Writes a Coord value to the packet stream
        /// </summary>
        /// <param name="value">Value to write</param>
        /// <param name="writer">PacketWriter to write to</param>
        public static void Write(Coord value, PacketWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.Write(value.Pos);
            writer.Write(value.Rot);
        }


        /// <summary>
        /// Reads a Shot from the packet stream
        /// </summary>
        /// <param name="reader">PacketReader to read from</param>
        public static Shot ReadShot(PacketReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            // The five floats are read in the same order that Write(Shot) emits them. Reordering
            // either side silently swaps shot parameters.
            return new Shot
            {
                Strength = reader.ReadSingle(),
                Pitch = reader.ReadSingle(),
                HorizontalSpin = reader.ReadSingle(),
                VerticalSpin = reader.ReadSingle(),
                Heading = reader.ReadSingle()
            };
        }

        /// <summary>
        /// Writes a Shot value to the packet stream
        /// </summary>
        /// <param name="value">Value to write</param>
        /// <param name="writer">PacketWriter to write to</param>
        public static void Write(Shot value, PacketWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.Write(value.Strength);
            writer.Write(value.Pitch);
            writer.Write(value.HorizontalSpin);
            writer.Write(value.VerticalSpin);
            writer.Write(value.Heading);

        }


        /// <summary>
        /// Reads a PlayerResult from the packet stream
        /// </summary>
        /// <param name="reader">PacketReader to read from</param>
        public static PlayerResult ReadPlayerResult(PacketReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            // The fields are read in the order Write(PlayerResult) writes them: index, ball group,
            // then four Int32 counters.
            PlayerResult value = new PlayerResult();
            value.PlayerIndex = ReadPlayerIndex(reader);
            value.BallSet = ReadBallGroup(reader);
            value.Sunk = reader.ReadInt32();
            value.ShotsTaken = reader.ReadInt32();
            value.Fouls = reader.ReadInt32();
            value.Wins = reader.ReadInt32();

            // The result is logged on both read and write, so the two ends of a transfer can be
            // compared.
            Program.WriteLine("\r\n" + value.ToString());

            return value;
        }

        /// <summary>
        /// Writes a PlayerResult value to the packet stream
        /// </summary>
        /// <param name="value">Value to write</param>
        /// <param name="writer">PacketWriter to write to</param>
        public static void Write(PlayerResult value, PacketWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            Write(value.PlayerIndex, writer);
            Write(value.BallSet, writer);
            writer.Write(value.Sunk);
            writer.Write(value.ShotsTaken);
            writer.Write(value.Fouls);
            writer.Write(value.Wins);

            Program.WriteLine("\r\n" + value.ToString());
        }

        /// <summary>
        /// Reads a RuleTurnStatus from the packet stream
        /// </summary>
        /// <param name="reader">PacketReader to read from</param>
        public static RuleTurnStatus ReadRuleTurnStatus(PacketReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            RuleTurnStatus value = new RuleTurnStatus();

            int pottedBallCount = reader.ReadInt32();
            // The count is checked against the bytes left in the packet before the array is
            // allocated. Each boolean takes at least one byte, so a count larger than the
            // remainder cannot be valid. This stops a corrupt or hostile count from allocating a
            // huge array.
            if (pottedBallCount < 0 || pottedBallCount > reader.Length - reader.Position)
            {
                throw new InvalidDataException("Invalid potted ball count in packet.");
            }
            value.PottedBallBitset = new bool[pottedBallCount];
            for (int i = 0; i < value.PottedBallBitset.Length; i++)
            {
                value.PottedBallBitset[i] = reader.ReadBoolean();
            }
            value.FirstBallHit = (ProxyID)reader.ReadInt32();
            value.Status = ReadMatchStatusType(reader);
            value.MatchState = ReadMatchStateType(reader);
            value.TurnPlayerIndex = (PlayerIndex)reader.ReadInt32();
            value.VisitPlayer = (PlayerIndex)reader.ReadInt32();
            value.PlayerOneBallGroup = (BallGroup)reader.ReadInt32();
            value.PlayerTwoBallGroup = (BallGroup)reader.ReadInt32();
            value.PlayerOneTag = reader.ReadString();
            value.PlayerTwoTag = reader.ReadString();
            return value;
        }

        /// <summary>
        /// Writes a RuleTurnStatus value to the packet stream
        /// </summary>
        /// <param name="value">Value to write</param>
        /// <param name="writer">PacketWriter to write to</param>
        public static void Write(RuleTurnStatus value, PacketWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // A missing bitset is replaced with sixteen false entries, so the reader always finds
            // a length prefix followed by that many booleans. Note that this assigns into the
            // caller's value.
            if (value.PottedBallBitset == null)
            {
                value.PottedBallBitset = new bool[16];
                for (int i = 0; i < value.PottedBallBitset.Length; ++i)
                {
                    value.PottedBallBitset[i] = false;
                }
            }
            
            // The length is written first because ReadRuleTurnStatus sizes its array from this
            // count. The field order below must match the reader exactly.
            writer.Write(value.PottedBallBitset.Length);
            foreach (bool pottedBall in value.PottedBallBitset)
            {
                writer.Write(pottedBall);
            }
            Write(value.FirstBallHit, writer);
            Write(value.Status, writer);
            Write(value.MatchState, writer);
            writer.Write((int)value.TurnPlayerIndex);
            writer.Write((int)value.VisitPlayer);
            writer.Write((int)value.PlayerOneBallGroup);
            writer.Write((int)value.PlayerTwoBallGroup);
            // Null tags are written as empty strings so the writer always emits a string, and the
            // reader's ReadString calls stay aligned with the stream.
            writer.Write(!string.IsNullOrEmpty(value.PlayerOneTag) ? value.PlayerOneTag : string.Empty);
            writer.Write(!string.IsNullOrEmpty(value.PlayerTwoTag) ? value.PlayerTwoTag : string.Empty);
        }


        /// <summary>
        /// Reads a Profile from the packet stream
        /// </summary>
        /// <param name="reader">PacketReader to read from</param>
        public static Profile ReadProfile(PacketReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            // Initializer members run in order, so the read order here must match the write order
            // in Write(Profile), from Gamertag through InvertVertical.
            return new Profile
            {
                Gamertag = reader.ReadString(),
                Index = ReadPlayerIndex(reader),
                Point = reader.ReadInt32(),
                GameCompleted = reader.ReadInt32(),
                GameAborted = reader.ReadInt32(),
                Token = reader.ReadInt32(),
                GamerID = reader.ReadByte(),
                InvertHorizontal = reader.ReadBoolean(),
                InvertVertical = reader.ReadBoolean()
            };
        }

        /// <summary>
        /// Writes a Profile value to the packet stream
        /// </summary>
        /// <param name="value">Value to write</param>
        /// <param name="writer">PacketWriter to write to</param>
        public static void Write(Profile value, PacketWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            // A null gamertag is turned into an empty string before writing, so the field is
            // always present in the stream. This also changes the caller's Profile.
            if (value.Gamertag == null)
            {
                value.Gamertag = String.Empty;
            }
            writer.Write(value.Gamertag);
            Write(value.Index, writer);
            writer.Write(value.Point);
            writer.Write(value.GameCompleted);
            writer.Write(value.GameAborted);
            writer.Write(value.Token);
            writer.Write(value.GamerID);
            writer.Write(value.InvertHorizontal);
            writer.Write(value.InvertVertical);
        }


        /// <summary>
        /// Reads a ItemsConfiguration from the packet stream
        /// </summary>
        /// <param name="reader">PacketReader to read from</param>
        public static ItemsConfiguration ReadItemsConfiguration(PacketReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            // The table size and ball type are cast from Int32 without range checks, matching the
            // int casts in Write(ItemsConfiguration).
            return new ItemsConfiguration
            {
                TableColorIndex = reader.ReadInt32(),
                TableSize = (TableSize)reader.ReadInt32(),
                BallType = (BallType)reader.ReadInt32()
            };
        }

        /// <summary>
        /// Writes a ItemsConfiguration value to the packet stream
        /// </summary>
        /// <param name="value">Value to write</param>
        /// <param name="writer">PacketWriter to write to</param>
        public static void Write(ItemsConfiguration value, PacketWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.Write(value.TableColorIndex);
            writer.Write((int)value.TableSize);
            writer.Write((int)value.BallType);
        }

        /// <summary>
        /// Reads a Coord from the packet stream
        /// </summary>
        /// <param name="reader">PacketReader to read from</param>
        public static Coord ReadCueCoord(PacketReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            return new Coord
            {
                Pos = reader.ReadVector3(),
                Rot = reader.ReadQuaternion()
            };
        }

        #endregion
    }
}
