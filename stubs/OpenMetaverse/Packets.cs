// Stands in for libopenmetaverse's packets: the two chat messages this project sends and reads,
// in the low-frequency wire form with no zero-coding.
using System;
using System.IO;

namespace OpenMetaverse.Packets {
	/// <summary>
	/// Builds and parses the two chat messages as low-frequency packets. Unlike libopenmetaverse,
	/// this stub's PacketType holds only these two, and it has no packet header object, no acks and
	/// no zero-coding.
	/// </summary>
	public enum PacketType {
		ChatFromViewer,
		ChatFromSimulator
	}

	public abstract class Packet {
		public abstract PacketType Type { get; }

		protected abstract ushort MessageNumber { get; }
		protected abstract void WriteFields(BinaryWriter writer);
		protected abstract void ReadFields(BinaryReader reader);

		/// <summary>
		/// Header (flags, big-endian sequence number, no extra header), then 0xFFFF and the
		/// big-endian message number, then the fields with numbers little-endian.
		/// </summary>
		public byte[] ToBytes() {
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			// Flags and sequence number are always written as zero here, whereas libopenmetaverse
			// writes the values from the packet's Header.
			writer.Write(new byte[] { 0, 0, 0, 0, 0, 0, 0xFF, 0xFF, (byte)(MessageNumber >> 8), (byte)MessageNumber });
			WriteFields(writer);
			return stream.ToArray();
		}

		/// <summary>
		/// packetEnd is the index of the last byte of the packet in buffer.
		/// </summary>
		public static Packet BuildPacket(byte[] buffer, ref int packetEnd, byte[] zeroBuffer) {
			// zeroBuffer is ignored and the flags byte is skipped unchecked, so a zero-coded
			// packet is misread here; libopenmetaverse uses zeroBuffer to expand such packets
			// before reading them.
			BinaryReader reader = new BinaryReader(new MemoryStream(buffer, 0, packetEnd + 1));
			reader.ReadBytes(5);
			reader.ReadBytes(reader.ReadByte());
			byte[] number = reader.ReadBytes(4);
			if( number.Length < 4 || number[0] != 0xFF || number[1] != 0xFF ) {
				throw new InvalidDataException("Not a low-frequency message");
			}
			int message = number[2] << 8 | number[3];
			Packet packet;
			switch( message ) {
				case 80:
					packet = new ChatFromViewerPacket();
					break;
				case 139:
					packet = new ChatFromSimulatorPacket();
					break;
				default:
					throw new InvalidDataException("Unknown message number " + message);
			}
			packet.ReadFields(reader);
			return packet;
		}

		protected static void WriteUUID(BinaryWriter writer, UUID id) {
			writer.Write(id.GetBytes());
		}

		protected static UUID ReadUUID(BinaryReader reader) {
			return UUID.FromBytes(ReadExactly(reader, 16));
		}

		protected static byte[] ReadExactly(BinaryReader reader, int count) {
			byte[] bytes = reader.ReadBytes(count);
			if( bytes.Length != count ) {
				throw new EndOfStreamException();
			}
			return bytes;
		}
	}

	public class ChatFromViewerPacket : Packet {
		public class AgentDataBlock {
			public UUID AgentID;
			public UUID SessionID;
		}

		public class ChatDataBlock {
			public byte[] Message = new byte[0];
			public byte Type;
			public int Channel;
		}

		public ChatFromViewerPacket() {
			AgentData = new AgentDataBlock();
			ChatData = new ChatDataBlock();
		}

		public override PacketType Type { get { return PacketType.ChatFromViewer; } }
		protected override ushort MessageNumber { get { return 80; } }

		protected override void WriteFields(BinaryWriter writer) {
			WriteUUID(writer, AgentData.AgentID);
			WriteUUID(writer, AgentData.SessionID);
			writer.Write((ushort)ChatData.Message.Length);
			writer.Write(ChatData.Message);
			writer.Write(ChatData.Type);
			writer.Write(ChatData.Channel);
		}

		protected override void ReadFields(BinaryReader reader) {
			AgentData.AgentID = ReadUUID(reader);
			AgentData.SessionID = ReadUUID(reader);
			ChatData.Message = ReadExactly(reader, reader.ReadUInt16());
			ChatData.Type = reader.ReadByte();
			ChatData.Channel = reader.ReadInt32();
		}

		public AgentDataBlock AgentData;
		public ChatDataBlock ChatData;
	}

	public class ChatFromSimulatorPacket : Packet {
		public class ChatDataBlock {
			public byte[] FromName = new byte[0];
			public UUID SourceID;
			public UUID OwnerID;
			public byte SourceType;
			public byte ChatType;
			public byte Audible;
			public Vector3 Position;
			public byte[] Message = new byte[0];
		}

		public ChatFromSimulatorPacket() {
			ChatData = new ChatDataBlock();
		}

		public override PacketType Type { get { return PacketType.ChatFromSimulator; } }
		protected override ushort MessageNumber { get { return 139; } }

		protected override void WriteFields(BinaryWriter writer) {
			writer.Write((byte)ChatData.FromName.Length);
			writer.Write(ChatData.FromName);
			WriteUUID(writer, ChatData.SourceID);
			WriteUUID(writer, ChatData.OwnerID);
			writer.Write(ChatData.SourceType);
			writer.Write(ChatData.ChatType);
			writer.Write(ChatData.Audible);
			writer.Write(ChatData.Position.X);
			writer.Write(ChatData.Position.Y);
			writer.Write(ChatData.Position.Z);
			writer.Write((ushort)ChatData.Message.Length);
			writer.Write(ChatData.Message);
		}

		protected override void ReadFields(BinaryReader reader) {
			ChatData.FromName = ReadExactly(reader, reader.ReadByte());
			ChatData.SourceID = ReadUUID(reader);
			ChatData.OwnerID = ReadUUID(reader);
			ChatData.SourceType = reader.ReadByte();
			ChatData.ChatType = reader.ReadByte();
			ChatData.Audible = reader.ReadByte();
			ChatData.Position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			ChatData.Message = ReadExactly(reader, reader.ReadUInt16());
		}

		public ChatDataBlock ChatData;
	}
}
