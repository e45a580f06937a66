/*
 * Hosts managed plugins inside the native client and relays events to them. Init loads every
 * plugin DLL from a folder, registers the plugins by name and installs an assembly resolver for
 * their dependencies. The public instance methods take incoming events (commands, controls,
 * packets, region features, shutdown) and fan them out to static events or to packet-type delegate
 * lists. The static delegate dictionaries are created by Init, so Init must run before any
 * AddDelegate or AddOutDelegate call. UIWrapper, CameraWrapper and SystemWrapper forward calls to
 * the host, and MonoControl stands for one host control by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using OpenMetaverse;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using OpenMetaverse.Packets;
using Microsoft.CSharp;
using OpenMetaverse.StructuredData;
using System.IO;

namespace MonoMainPlugin
{
    /// <summary>
    /// Interface class for plugins to communicate with SL Client
    /// </summary>
    public class MainPlugin
    {	
        /// <summary>
        /// Does no setup; every field stays null until Init runs.
        /// </summary>
        public MainPlugin()
        {
        }
		
		/// <summary>
		/// Finds dependencies the runtime could not locate by looking for a DLL named after the
		/// simple assembly name. Example: "Foo, Culture=neutral, PublicKeyToken=null" is cut at its
		/// first comma to "Foo" and looked up as mMainPath/Foo.dll. Returning null tells the
		/// runtime this handler cannot supply the assembly.
		/// </summary>
		public System.Reflection.Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
		{
			string filename = args.Name;
			if( filename.IndexOf(",") != -1) {
				filename = args.Name.Substring(0, args.Name.IndexOf(","));
			}
			// Only mMainPath is searched here, not the plugins folder.
			string path = System.IO.Path.Combine(mMainPath, filename) + ".dll";
			if( System.IO.File.Exists( path ) ) {
				return System.Reflection.Assembly.LoadFrom(path);
			}
			else {
				BasicWrapper.DebugOutput("Could not resolve assembly:" + args.Name + " for " +
					(args.RequestingAssembly != null ? args.RequestingAssembly.GetName().ToString() : "") );
			}
			return null;
		}
		
		/// <summary>
		/// Sets paths and creates the registries before loading anything. Each DLL is handled
		/// inside its own try, so a file that fails to load or to list its types is logged and
		/// skipped while the rest still load.
		/// </summary>
		public void Init(string plug_path, string main_path)
		{
			mPluginsPath = plug_path;
			mMainPath = main_path;
			mRegisteredPlugins = new Dictionary<string, IMonoPlugin>();
			mRegisteredControls = new Dictionary<string, MonoControl>();
			mMessageDelegates = new Dictionary<PacketType, List<MessageDelegate>>();
			mOutMessageDelegates = new Dictionary<PacketType, List<OutMessageDelegate>>();
			// Added before any plugin loads, so dependencies requested while reading exported
			// types or constructing plugins can already resolve from mMainPath.
			System.AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
            // Directory.GetFiles with a pattern searches only the top-level folder, so DLLs in
            // subfolders are not loaded.
            string[] plugin_files = Directory.GetFiles(mPluginsPath, "*.dll"); 
			foreach (string path in plugin_files) {
				try {
					Assembly asm = Assembly.LoadFrom(path);
					Type[] types = asm.GetExportedTypes();
					foreach(Type type in types ) {
						// Every exported concrete type assignable to IMonoPlugin is instantiated,
						// so one DLL can yield several plugins. Each needs a public parameterless
						// constructor.
						if( typeof(IMonoPlugin).IsAssignableFrom(type) && !type.IsAbstract ) {
							IMonoPlugin instance = (IMonoPlugin)Activator.CreateInstance(type);
							BasicWrapper.DebugOutput("Loading plugin:" + instance.GetName() );
							// A plugin whose Init throws is not registered. Dictionary.Add also
							// throws when a second plugin reuses a name that is already taken;
							// that lands in the same catch and is logged as an Init exception,
							// even though that plugin's Init has already run.
							try {
								instance.Init();
								mRegisteredPlugins.Add(instance.GetName(), instance);
								BasicWrapper.DebugOutput("Successfully registered plugin " + instance.GetName());
							}
							catch (Exception e) {
								BasicWrapper.DebugOutput("Exception in Init()," +
								"plugin:" + instance.GetName() + ":" + e.Message + "," + e.Source );
							}
						}
					}
				}
				catch( Exception e ) {
					BasicWrapper.DebugOutput("Failed to load plugin from:" + path + "," + e.Message);
				}
			}
		}
		/// <summary>
		/// Unknown names are ignored silently, and an exception from Run is logged without being
		/// rethrown.
		/// </summary>
		public void RunPlugin(string name)
		{
			if(mRegisteredPlugins.ContainsKey(name) ) {
				try {
					mRegisteredPlugins[name].Run();
				}
				catch(Exception e ) {
					BasicWrapper.DebugOutput("Exception in Run()," +
					"plugin:" + name + "," + e.Message + "," + e.Source );
				}
			}
		}
		
		/// <summary>
		/// Each name is followed by a comma, in the dictionary's enumeration order: plugins A and B
		/// give "A,B,". With no plugins the result is "".
		/// </summary>
		public string GetRegisteredPlugins()
		{
			string retval="";
			foreach( KeyValuePair<string, IMonoPlugin> entry in mRegisteredPlugins ) {
				retval += entry.Key + ",";
			}
			return retval;
		}

		public delegate void OnShutdownDelegate();
		public static event OnShutdownDelegate OnShutdown;
		/// <summary>
		/// Subscribers run in subscription order. If one throws, the multicast call stops there,
		/// later subscribers are skipped, and the exception is only logged.
		/// </summary>
		public void OnShutdownEvent() {
			try {
				if( OnShutdown != null ) {
					OnShutdown();
				}
			}
			catch( Exception e ) {
				BasicWrapper.DebugOutput("Exception in OnShutdown():" + e.Message);
			}
		}
		
		public delegate void OnAddControlDelegate(MonoControl control);
		public static event OnAddControlDelegate OnAddControl;

		/// <summary>
		/// A duplicate id is ignored, so OnAddControl fires once per id. The inner catch keeps a
		/// subscriber's exception apart from registration failures, and in that case the control
		/// stays registered.
		/// </summary>
		public void RegisterControl(string id, string name, string type) {
			try {
				if( !mRegisteredControls.ContainsKey(id) ) {
					MonoControl control = new MonoControl(id, name, type, this);
					mRegisteredControls.Add(id, control);
					// OnAddControl is static and multicast, so one call notifies every subscriber
					// once, however many plugins are registered.
					try {
						if( OnAddControl != null ) {
							OnAddControl(control);
						}
					}
					catch (Exception e ) {
						BasicWrapper.DebugOutput("Exception in AddControl()," +
							e.Message + "," + e.Source + ", control id:" + id );
					}
				}
			}
			catch( Exception e ) {
				BasicWrapper.DebugOutput("Exception in RegisterControl():" + e.Message);
			}
		}
		
		/// <summary>
		/// Ids never passed to RegisterControl are dropped without notice.
		/// </summary>
		public void OnControlEvent(string id, string value) {
			if( mRegisteredControls.ContainsKey(id) ) {
				mRegisteredControls[id].OnControlCallback(value);
			}
		}
		
		public delegate void CommandDelegate(string name, OSD data);
		public static event CommandDelegate OnCommand;
		/// <summary>
		/// data is LLSD binary. It is parsed once, and the same OSD goes to every subscriber, each
		/// of which filters by command name (see CommandToybox.HandleCommand). A parse failure is
		/// logged and no subscriber runs.
		/// </summary>
		public void OnCommandEvent(string command, byte[] data) {
			try {
				OSD command_data = OSDParser.DeserializeLLSDBinary(data);
				if( OnCommand != null ) {
					OnCommand(command, command_data);
				}
			}
			catch(Exception e) {
				BasicWrapper.DebugOutput("Exception in OnCommand():" + e.Message);
			}
		}

		/// <summary>
		/// Stored in static fields, so plugins can read MainPlugin.clientID and sessionID without
		/// an instance.
		/// </summary>
		public void SetClientParams(string cID, string sessID)
		{
			clientID = new UUID(cID);
			sessionID = new UUID(sessID);
		}
		
		#region Packet functions
		/// <summary>
		/// The results of all handlers for a packet are combined with AND; see CallDelegates.
		/// </summary>
		public delegate bool MessageDelegate(Packet packet);
		public delegate bool OutMessageDelegate(Packet packet);
		/// <summary>
		/// Static, so plugin code can register without a MainPlugin reference. Because Init creates
		/// them, any use before Init throws NullReferenceException.
		/// </summary>
		private static Dictionary<PacketType, List<MessageDelegate>> mMessageDelegates;
		private static Dictionary<PacketType, List<OutMessageDelegate>> mOutMessageDelegates;

		/// <summary>
		/// The first delegate for a type also subscribes the host to that packet type by its enum
		/// name, so the host is asked once per type. Delegates compare equal by target and method,
		/// so the same handler is stored at most once.
		/// </summary>
		public static void AddDelegate(PacketType ptype, MessageDelegate mdel)
		{
			if (!mMessageDelegates.ContainsKey(ptype))
			{
				mMessageDelegates[ptype] = new List<MessageDelegate>();
				BasicWrapper.SubscribeToEvent(ptype.ToString());
			}
			List<MessageDelegate> mDel = mMessageDelegates[ptype];
			if (!mDel.Contains(mdel))
			{
				mDel.Add(mdel);
			}
		}

		/// <summary>
		/// Runs the handlers for p.Type in registration order and ANDs their results, starting from
		/// true, so with no handlers the result is true. &amp;&amp; short-circuits, so once a
		/// handler returns false the later ones are not called. A handler that throws is logged and
		/// leaves the result unchanged. Example: handlers returning true, false, true give false,
		/// and the third never runs.
		/// </summary>
		public bool CallDelegates(Packet p)
		{
			bool retval = true;
			if (mMessageDelegates.ContainsKey(p.Type))
			{
				foreach (MessageDelegate mdel in mMessageDelegates[p.Type])
				{
					try
					{
						retval = retval && mdel(p);
					}
					catch (Exception e)
					{
						BasicWrapper.DebugOutput("Error in packet delegate:" + e.Message);
					}
				}
			}
			return retval;
		}

		/// <summary>
		/// Same scheme as AddDelegate for outgoing packets, with its own dictionary and host
		/// subscription, so a type can be watched in each direction separately.
		/// </summary>
		public static void AddOutDelegate(PacketType ptype, OutMessageDelegate mdel)
		{
			if (!mOutMessageDelegates.ContainsKey(ptype))
			{
				mOutMessageDelegates[ptype] = new List<OutMessageDelegate>();
				BasicWrapper.SubscribeToOutEvent(ptype.ToString());
			}
			List<OutMessageDelegate> mDel = mOutMessageDelegates[ptype];
			if (!mDel.Contains(mdel))
			{
				mDel.Add(mdel);
			}
		}

		/// <summary>
		/// Same rule as CallDelegates: stop calling at the first false, and log exceptions without
		/// changing the result.
		/// </summary>
		public bool CallOutDelegates(Packet p)
		{
			bool retval = true;
			if (mOutMessageDelegates.ContainsKey(p.Type))
			{
				foreach (OutMessageDelegate mdel in mOutMessageDelegates[p.Type])
				{
					try
					{
						retval = retval && mdel(p);
					}
					catch (Exception e)
					{
						BasicWrapper.DebugOutput("Error in out packet delegate:" + e.Message);
					}
				}
			}
			return retval;
		}
		/// <summary>
		/// name plays no part in the dispatch; the packet type parsed from buffer picks the
		/// handlers. size starts as the index of the last byte because BuildPacket takes the end
		/// position by reference. packetBuffer is the scratch array it takes for decoding, and a
		/// new one is allocated for each call.
		/// </summary>
		public bool OnMessageEvent(string name, byte[] buffer)
		{
			int size = buffer.GetLength(0) - 1;
			byte[] packetBuffer = new byte[8192];

			Packet packet = Packet.BuildPacket(buffer, ref size, packetBuffer);

			return CallDelegates(packet);
		}
		
		/// <summary>
		/// Outgoing counterpart of OnMessageEvent, dispatching through CallOutDelegates.
		/// </summary>
		public bool OnOutMessageEvent(string name, byte[] buffer)
		{
			int size = buffer.GetLength(0) - 1;
			byte[] packetBuffer = new byte[8192];

			Packet packet = Packet.BuildPacket(buffer, ref size, packetBuffer);

			return CallOutDelegates(packet);
		}
		#endregion
		
		/// <summary>
		/// Called from native code to set region feature flags
		/// </summary>
		public delegate void RegionFeaturesDelegate(byte[] features);
		public static event RegionFeaturesDelegate OnRegionFeatures;
		/// <summary>
		/// The bytes go to subscribers unparsed. A subscriber that throws stops the remaining ones,
		/// and the exception is only logged.
		/// </summary>
		public void SetRegionFeatures(byte[] features) {
			try {
				if( OnRegionFeatures != null) {
					OnRegionFeatures(features);
				}
			}
			catch( Exception e ) {
				BasicWrapper.DebugOutput("Exception in OnRegionFeatures():" + e.Message);
			}
		}
		

		private string mPluginsPath;
		private string mMainPath;

		/// <summary>
		/// Keyed by IMonoPlugin.GetName, which is also the key RunPlugin looks up.
		/// </summary>
		private Dictionary<string, IMonoPlugin> mRegisteredPlugins;
		/// <summary>
		/// Keyed by the id given to RegisterControl, which OnControlEvent uses to route callbacks.
		/// </summary>
		private Dictionary<string, MonoControl> mRegisteredControls;
		public static UUID clientID;
		public static UUID sessionID;
    }	

	/// <summary>
	/// Managed handle for one host control, identified by mID. Value and visibility are not stored
	/// here; each property access goes through UIWrapper to the host.
	/// </summary>
	public class MonoControl
	{
		/// <summary>
		/// Strings are empty and mMainPlugin is null. RegisterControl stores only the controls it
		/// creates, so a control built here gets no callbacks from MainPlugin.
		/// </summary>
		public MonoControl() {
			mID = "";
			mType = "";
			mName = "";
		}
		public MonoControl(string id, string name, string type, MainPlugin main_plugin) {
			mName = name;
			mID = id;
			mType = type;
			mMainPlugin = main_plugin;
		}
		
		public delegate void ControlCallback(string value);

		public event ControlCallback OnControlEvent;

		/// <summary>
		/// Called by MainPlugin.OnControlEvent. A throwing subscriber stops the rest and is logged
		/// with the control's name and id.
		/// </summary>
		public void OnControlCallback(string value) {
			try {
				if( OnControlEvent != null ) {
					OnControlEvent(value);
				}
			}
			catch( Exception e ) {
				BasicWrapper.DebugOutput("Exception in control event:" + mName + "," + mID +
					":" + e.Message + "," + e.Source );
			}
		}

		/// <summary>
		/// A get asks the host for the current bytes and parses them as LLSD binary, and a set
		/// serializes to LLSD binary and sends the result. Nothing is cached, so every access
		/// crosses to native code.
		/// </summary>
		public OSD mValue {
			get {
				return OSDParser.DeserializeLLSDBinary(UIWrapper.GetControlValue(mID));
			}
			set {
				UIWrapper.SetControlValue(mID, OSDParser.SerializeLLSDBinary(value));
			}
		}
		/// <summary>
		/// Reads and writes the host's visibility directly on each access, like mValue.
		/// </summary>
		public bool mVisible {
			get {
				return UIWrapper.GetControlVisibility(mID);
			}
			set {
				UIWrapper.SetControlVisibility(mID, value);
			}
		}
		
		public string mID;
		public string mName;
		public string mType;	
		
		private MainPlugin mMainPlugin;
	}
	/// <summary>
	/// Basic wrapper class to UI manager calls
	/// </summary>
	public class UIWrapper {
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeParamIndex = 0)]
		private static extern byte[] internal_get_control_value(
			[MarshalAs(UnmanagedType.LPStr)] string id);
		
		[MethodImplAttribute(MethodImplOptions.InternalCall)] 
		private static extern void internal_set_control_value(
			[MarshalAs(UnmanagedType.LPStr)] string id,
			[MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeParamIndex = 0)]byte[] value);
			
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		[return:MarshalAs(UnmanagedType.I1)]
		private static extern bool internal_get_control_visibility(
			[MarshalAs(UnmanagedType.LPStr)] string id);
		
		/// <summary>
		/// Declared to return a string, which SetControlVisibility discards.
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		[return:MarshalAs(UnmanagedType.LPStr)]
		private static extern string internal_set_control_visibility(
			[MarshalAs(UnmanagedType.LPStr)] string id,
			[MarshalAs(UnmanagedType.I1)]bool visible);
			
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_register_floater(
			[MarshalAs(UnmanagedType.LPStr)] string name,
			[MarshalAs(UnmanagedType.LPStr)] string file);
		
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_show_floater(
			[MarshalAs(UnmanagedType.LPStr)] string name);
			
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_hide_floater(
			[MarshalAs(UnmanagedType.LPStr)] string name);
			
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_close_floater(
			[MarshalAs(UnmanagedType.LPStr)] string name);
			
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_set_floater_rect(
			[MarshalAs(UnmanagedType.LPStr)] string name, int x, int y, int x1, int y1);
			
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_add_new_command_button(
			[MarshalAs(UnmanagedType.LPStr)] string name,
			[MarshalAs(UnmanagedType.LPStr)] string icon,
			[MarshalAs(UnmanagedType.LPStr)] string tooltip_ref,
			[MarshalAs(UnmanagedType.LPStr)] string label_ref,
			[MarshalAs(UnmanagedType.LPStr)] string execute_function);
		
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_add_button_to_toolbar(
			[MarshalAs(UnmanagedType.LPStr)] string name,
			int toolbar, int rank);
			
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_remove_toolbar_button(
			[MarshalAs(UnmanagedType.LPStr)] string name);
		
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_register_command_handler(
			[MarshalAs(UnmanagedType.LPStr)] string handler);
		
		/// <summary>
		/// Returns the host's raw bytes; MonoControl.mValue parses them as LLSD binary.
		/// </summary>
		public static byte[] GetControlValue(string id) {
			return internal_get_control_value(id);
		}
		
		public static void SetControlValue(string id, byte[] value) {
			internal_set_control_value(id, value);
		}
		
		public static bool GetControlVisibility(string id) {
			return internal_get_control_visibility(id);
		}
		
		public static void SetControlVisibility(string id, bool visible) {
			internal_set_control_visibility(id, visible);
		}
		
		public static void RegisterFloater(string name, string file) {
			internal_register_floater(name, file);
		}
		public static void ShowFloater(string name) {
			internal_show_floater(name);
		}
		public static void HideFloater(string name) {
			internal_hide_floater(name);
		}
		public static void CloseFloater(string name) {
			internal_close_floater(name);
		}
		public static void SetFloaterRect(string name, int x, int y, int x1, int y1) {
			internal_set_floater_rect(name, x, y, x1, y1);
		}
		
		/// <summary>
		/// execute_function is the command the button triggers. CommandToybox passes its generated
		/// name here after registering it with RegisterCommandHandler.
		/// </summary>
		public static void AddNewCommandButton(string name,
			string icon,
			string tooltip_ref,
			string label_ref,
			string execute_function) {
			internal_add_new_command_button(name, icon, tooltip_ref, label_ref, execute_function);
		}
		
		/// <summary>
		/// toolbar is a Toolbars value cast to int, and rank is passed through unchanged.
		/// </summary>
		public static void AddButtonToToolbar(string name, int toolbar, int rank) {
			internal_add_button_to_toolbar(name, toolbar, rank);
		}
		
		public static void RemoveToolbarButton(string name) {
			internal_remove_toolbar_button(name);
		}
		
		/// <summary>
		/// CommandToybox calls this on every AddCommand, including repeats of the same name.
		/// </summary>
		public static void RegisterCommandHandler(string command) {
			internal_register_command_handler(command);
		}
	}
	
	public class CameraWrapper {
		/// <summary>
		/// Moves and reads the host camera. Vectors cross as separate floats in X, Y, Z order, and
		/// the getters rebuild a Vector3 from a float array of three elements.
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_set_camera_origin(
			float x,
			float y,
			float z);
			
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_set_camera_position_and_focus(
			float x,float y, float z,
			float x1, float y1, float z1);
			
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		[return:MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R4, SizeConst=3)]
		private static extern float[] internal_get_camera_position();
		
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		[return:MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R4, SizeConst=3)]
		private static extern float[] internal_get_camera_focus();
		
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_set_focus_on_avatar(
			[MarshalAs(UnmanagedType.I1)]bool onavatar,
			[MarshalAs(UnmanagedType.I1)]bool animate);
			
		public static void SetCameraOrigin(Vector3 vec) {
			internal_set_camera_origin(vec.X,vec.Y,vec.Z);
		}
		
		public static void SetCameraPosAndFocus(Vector3 pos, Vector3 focus) {
			internal_set_camera_position_and_focus(pos.X, pos.Y, pos.Z, focus.X, focus.Y, focus.Z);
		}
		
		/// <summary>
		/// Indexes 0, 1 and 2 of the host array become X, Y and Z.
		/// </summary>
		public static Vector3 GetCameraPos() {
			float[] result = internal_get_camera_position();
			return new Vector3(result[0], result[1], result[2]);
		}
		
		public static Vector3 GetCameraFocus() {
			float[] result = internal_get_camera_focus();
			return new Vector3(result[0], result[1], result[2]);
		}
		
		public static void SetFocusOnAvatar(bool onAvatar, bool animate) {
			internal_set_focus_on_avatar(onAvatar, animate);
		}
	}
	
	public class SystemWrapper {
		/// <summary>
		/// Typed get and set for host settings looked up by name. The accessor chosen decides which
		/// host function receives the name.
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		[return:MarshalAs(UnmanagedType.I1)]
		private static extern bool internal_get_global_bool_setting(
			[MarshalAs(UnmanagedType.LPStr)] string name);
		
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_set_global_bool_setting(
			[MarshalAs(UnmanagedType.LPStr)] string name,
			[MarshalAs(UnmanagedType.I1)] bool val);
		
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		[return:MarshalAs(UnmanagedType.R4)]
		private static extern float internal_get_global_float_setting(
			[MarshalAs(UnmanagedType.LPStr)] string name);
		
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_set_global_float_setting(
			[MarshalAs(UnmanagedType.LPStr)] string name,
			[MarshalAs(UnmanagedType.R4)] float val);
		
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		[return:MarshalAs(UnmanagedType.LPStr)]
		private static extern string internal_get_global_string_setting(
			[MarshalAs(UnmanagedType.LPStr)] string name);
		
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_set_global_string_setting(
			[MarshalAs(UnmanagedType.LPStr)] string name,
			[MarshalAs(UnmanagedType.LPStr)] string val);
			
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		[return:MarshalAs(UnmanagedType.I4)]
		private static extern int internal_get_global_int_setting(
			[MarshalAs(UnmanagedType.LPStr)] string name);
		
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		private static extern void internal_set_global_int_setting(
			[MarshalAs(UnmanagedType.LPStr)] string name,
			[MarshalAs(UnmanagedType.I4)] int val);

		
		public static bool GetBoolSetting(string name) {
			return internal_get_global_bool_setting(name);
		}
		public static void SetBoolSetting(string name, bool val) {
			internal_set_global_bool_setting(name, val);
		}
		
		public static float GetFloatSetting(string name) {
			return internal_get_global_float_setting(name);
		}
		
		public static void SetFloatSetting(string name, float val) {
			internal_set_global_float_setting(name, val);
		}
		
		public static string GetStringSetting(string name) {
			return internal_get_global_string_setting(name);
		}
		public static void SetStringSetting(string name, string val) {
			internal_set_global_string_setting(name, val);
		}
		
		public static int GetIntSetting(string name) {
			return internal_get_global_int_setting(name);
		}
		
		public static void SetIntSetting(string name, int val) {
			internal_set_global_int_setting(name, val);
		}
	}
	
	/// <summary>
	/// MainPlugin.Init instantiates every exported concrete implementer through its public
	/// parameterless constructor. GetName is called before Init, for logging, so it cannot rely on
	/// Init having run. Its result is also the registry key RunPlugin uses, and Run is reached only
	/// through RunPlugin.
	/// </summary>
	public interface IMonoPlugin
    {
        void Init();
		string GetName();
        void Run();
    }
}
