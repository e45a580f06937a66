// Stands in for libopenmetaverse's UUID and Vector3: only the members this project calls.
using System;

namespace OpenMetaverse {
	public struct UUID {
		public UUID(string val) {
			mGuid = new Guid(val);
		}

		public static UUID Random() {
			return new UUID(Guid.NewGuid().ToString());
		}

		public static readonly UUID Zero = new UUID(Guid.Empty.ToString());

		public override string ToString() {
			return mGuid.ToString("D");
		}

		/// <summary>
		/// The 16 bytes in the order of the string form.
		/// </summary>
		internal byte[] GetBytes() {
			string hex = mGuid.ToString("N");
			byte[] bytes = new byte[16];
			for( int i = 0; i < 16; i++ ) {
				bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			}
			return bytes;
		}

		internal static UUID FromBytes(byte[] bytes) {
			return new UUID(BitConverter.ToString(bytes).Replace("-", ""));
		}

		private Guid mGuid;
	}

	public struct Vector3 {
		public Vector3(float x, float y, float z) {
			X = x;
			Y = y;
			Z = z;
		}

		public float X;
		public float Y;
		public float Z;
	}
}
