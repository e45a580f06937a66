// Stands in for libopenmetaverse's structured data: undefined, real, string and map values, and
// binary LLSD without its header line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace OpenMetaverse.StructuredData {
	/// <summary>
	/// Models only undefined, real, string and map values. libopenmetaverse also has integer,
	/// boolean, UUID, array and other types, and its OSDMap can be built and indexed, while this
	/// one can only be enumerated.
	/// </summary>
	public class OSD {
		public static OSD FromReal(double value) {
			return new OSDReal(value);
		}

		public virtual double AsReal() {
			return 0.0;
		}

		public virtual string AsString() {
			return "";
		}

		public override string ToString() {
			return AsString();
		}

		public static explicit operator string(OSD value) {
			return value.AsString();
		}
	}

	internal class OSDReal : OSD {
		public OSDReal(double value) {
			mValue = value;
		}

		public override double AsReal() {
			return mValue;
		}

		public override string AsString() {
			return mValue.ToString();
		}

		public double mValue;
	}

	internal class OSDString : OSD {
		public OSDString(string value) {
			mValue = value;
		}

		public override string AsString() {
			return mValue;
		}

		public string mValue;
	}

	public class OSDMap : OSD, IEnumerable<KeyValuePair<string, OSD>> {
		public IEnumerator<KeyValuePair<string, OSD>> GetEnumerator() {
			return mMap.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		internal Dictionary<string, OSD> mMap = new Dictionary<string, OSD>();
	}

	public static class OSDParser {
		public static byte[] SerializeLLSDBinary(OSD data) {
			MemoryStream stream = new MemoryStream();
			Write(stream, data);
			return stream.ToArray();
		}

		/// <summary>
		/// Throws on an unknown marker and on data that ends early.
		/// </summary>
		public static OSD DeserializeLLSDBinary(byte[] data) {
			// Data that starts with the binary LLSD header line fails here on the unknown marker,
			// while libopenmetaverse skips that header.
			int pos = 0;
			return Read(data, ref pos);
		}

		private static void Write(MemoryStream stream, OSD data) {
			if( data is OSDReal ) {
				stream.WriteByte((byte)'r');
				WriteBigEndian(stream, BitConverter.GetBytes(((OSDReal)data).mValue));
			}
			else if( data is OSDString ) {
				stream.WriteByte((byte)'s');
				WriteText(stream, ((OSDString)data).mValue);
			}
			else if( data is OSDMap ) {
				stream.WriteByte((byte)'{');
				WriteBigEndian(stream, BitConverter.GetBytes(((OSDMap)data).mMap.Count));
				foreach( KeyValuePair<string, OSD> entry in (OSDMap)data ) {
					stream.WriteByte((byte)'k');
					WriteText(stream, entry.Key);
					Write(stream, entry.Value);
				}
				stream.WriteByte((byte)'}');
			}
			else {
				stream.WriteByte((byte)'!');
			}
		}

		private static void WriteText(MemoryStream stream, string text) {
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			WriteBigEndian(stream, BitConverter.GetBytes(bytes.Length));
			stream.Write(bytes, 0, bytes.Length);
		}

		private static void WriteBigEndian(MemoryStream stream, byte[] bytes) {
			if( BitConverter.IsLittleEndian ) {
				Array.Reverse(bytes);
			}
			stream.Write(bytes, 0, bytes.Length);
		}

		private static OSD Read(byte[] data, ref int pos) {
			byte marker = Take(data, ref pos, 1)[0];
			switch( (char)marker ) {
				case '!':
					return new OSD();
				case 'r':
					return new OSDReal(BitConverter.ToDouble(TakeBigEndian(data, ref pos, 8), 0));
				case 's':
					return new OSDString(ReadText(data, ref pos));
				case '{':
					OSDMap map = new OSDMap();
					for( int count = BitConverter.ToInt32(TakeBigEndian(data, ref pos, 4), 0); count > 0; count-- ) {
						if( Take(data, ref pos, 1)[0] != 'k' ) {
							throw new InvalidDataException("LLSD map key expected");
						}
						string key = ReadText(data, ref pos);
						map.mMap[key] = Read(data, ref pos);
					}
					if( Take(data, ref pos, 1)[0] != '}' ) {
						throw new InvalidDataException("LLSD map end expected");
					}
					return map;
				default:
					throw new InvalidDataException("Unknown LLSD marker " + marker);
			}
		}

		private static string ReadText(byte[] data, ref int pos) {
			int length = BitConverter.ToInt32(TakeBigEndian(data, ref pos, 4), 0);
			return Encoding.UTF8.GetString(Take(data, ref pos, length));
		}

		private static byte[] TakeBigEndian(byte[] data, ref int pos, int count) {
			byte[] bytes = Take(data, ref pos, count);
			if( BitConverter.IsLittleEndian ) {
				Array.Reverse(bytes);
			}
			return bytes;
		}

		private static byte[] Take(byte[] data, ref int pos, int count) {
			if( count < 0 || pos + count > data.Length ) {
				throw new EndOfStreamException("LLSD data ends early");
			}
			byte[] bytes = new byte[count];
			Array.Copy(data, pos, bytes, 0, count);
			pos += count;
			return bytes;
		}
	}
}
