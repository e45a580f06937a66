/*
 * Routes named UI commands to managed handlers. AddCommand registers the name with the host and
 * keeps a handler list per name, and one subscription to the static MainPlugin.OnCommand feeds
 * HandleCommand, which runs the list for the matching name. The button helpers build on this by
 * generating a command name for each button.
 */
using System;
using System.Collections.Generic;
using OpenMetaverse;
using OpenMetaverse.StructuredData;

namespace MonoMainPlugin {
	/// <summary>
	/// These are cast to int before reaching the host, so the numeric values, not the names, are
	/// what cross.
	/// </summary>
	public enum Toolbars {
		TOOLBAR_NONE = 0,
		TOOLBAR_LEFT = 1,
		TOOLBAR_RIGHT = 2,
		TOOLBAR_BOTTOM = 3,
		TOOLBAR_TOP = 4,
		TOOLBAR_3P_DEFAULT = 5,
		TOOLBAR_GESTURE = 6
	}
	
	public class CommandToybox {
		public CommandToybox() {
			mButtonEvents = new Dictionary<string, List<CommandClientHandler>>();
		}
		/// <summary>
		/// Every toybox receives every command, and names with no handlers here are ignored.
		/// Handlers run in the order they were added.
		/// </summary>
		private void HandleCommand(string name, OSD data) {
			if( mButtonEvents.ContainsKey(name) ) {
				foreach( CommandClientHandler delg in mButtonEvents[name] ) {
					delg(data);
				}
			}
		}
		
		public delegate void CommandClientHandler(OSD data);
		public void AddCommand(string name, CommandClientHandler handler) {
			UIWrapper.RegisterCommandHandler(name);
			
			// Removing before adding keeps one HandleCommand subscription per toybox, so a second
			// AddCommand does not make each handler run twice.
			MainPlugin.OnCommand -= new MainPlugin.CommandDelegate(HandleCommand);
			MainPlugin.OnCommand += new MainPlugin.CommandDelegate(HandleCommand);

			if( mButtonEvents.ContainsKey(name) ) {
				mButtonEvents[name].Add(handler);
			}
			else {
				List<CommandClientHandler> list = new List<CommandClientHandler>();
				list.Add (handler);
				mButtonEvents.Add(name, list);
			}
		}
		
		public void AddCommandButton(string name, string icon, string tooltip_ref, string label_ref, CommandClientHandler handler) {
			// The random UUID gives each button its own command name, so two buttons never share a
			// handler list.
			string uuid_name = "MonoCommand." + UUID.Random().ToString();

			AddCommand(uuid_name, handler);

			UIWrapper.AddNewCommandButton(name,icon,tooltip_ref, label_ref, uuid_name);
		}
		
		public void AddCommandButtonToToolbar(string name, Toolbars toolbar = Toolbars.TOOLBAR_BOTTOM, int rank = 0) {
			UIWrapper.AddButtonToToolbar(name, (int)toolbar, rank);
		}
		
		public void RemoveToolbarButton(string name) {
			UIWrapper.RemoveToolbarButton(name);
		}
		
		private Dictionary<string, List<CommandClientHandler>> mButtonEvents;
	}
}
