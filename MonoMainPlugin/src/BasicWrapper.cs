/*
 * Exposes host functions to managed plugin code. Each private extern is marked InternalCall, so
 * the runtime binds it to a native function registered by the host, and each public static method
 * forwards its arguments unchanged. Strings cross as ANSI C strings and byte arrays as arrays of
 * one-byte elements.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using OpenMetaverse.Packets;

namespace MonoMainPlugin
{
	/// <summary>
	/// Holds no state and every member is static, so callers use the class without an instance.
	/// </summary>
	public class BasicWrapper
	{
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_debug_output([MarshalAs(UnmanagedType.LPStr)]string str);
		
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_inject_mono_message([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeParamIndex = 0)]byte[] msg);

		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_subscribe_to_event([MarshalAs(UnmanagedType.LPStr)]string event_name);

		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_subscribe_to_out_event([MarshalAs(UnmanagedType.LPStr)]string event_name);
		
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_queue_mono_message(
			[MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeParamIndex =0)]byte[] msg,
			[MarshalAs(UnmanagedType.I1)]bool do_not_process);

		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_inject_incoming_message([MarshalAs(UnmanagedType.LPArray,
		                                                                       ArraySubType = UnmanagedType.I1, 
		                                                                       SizeParamIndex = 0)]byte[] msg);

		public static void DebugOutput(string str) {
			internal_debug_output(str);
		}

		public static void InjectMonoMessage(byte[] msg) {
			internal_inject_mono_message(msg);
		}

		/// <summary>
		/// do_not_process crosses as a one-byte boolean; no logic is added here, so its effect is
		/// decided entirely on the native side.
		/// </summary>
		public static void QueueMonoMessage(byte[] msg, bool do_not_process) {
			internal_queue_mono_message(msg, do_not_process);
		}

		/// <summary>
		/// MainPlugin.AddDelegate calls this once per packet type, with the PacketType enum name as
		/// the event name.
		/// </summary>
		public static void SubscribeToEvent(string event_name) {
			internal_subscribe_to_event(event_name);
		}

		/// <summary>
		/// MainPlugin.AddOutDelegate calls this the same way for outgoing packet types.
		/// </summary>
		public static void SubscribeToOutEvent(string event_name) {
			internal_subscribe_to_out_event(event_name);
		}
		
		public static void InjectIncomingMessage(byte[] msg) {
			internal_inject_incoming_message(msg);
		}

	}	
}
