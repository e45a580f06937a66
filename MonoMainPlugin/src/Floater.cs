/*
 * Wraps one host floater window by name, forwarding show, hide, close and placement calls to
 * UIWrapper.
 */
using OpenMetaverse;
using OpenMetaverse.StructuredData;

namespace MonoMainPlugin {
	public class Floater {
		public Floater(string name, string skin_file) {
			mName = name;
			UIWrapper.RegisterFloater(name, skin_file);
			mVisible = false;
		}
		
		public void Show() {
			UIWrapper.ShowFloater(mName);
			mVisible = true;
		}
		public void Hide() {
			UIWrapper.HideFloater(mName);
			mVisible = false;
		}
		public void Close() {
			UIWrapper.CloseFloater(mName);
			mVisible = false;
		}
		
		public void SetRect(int x1, int y1, int x2, int y2) {
			UIWrapper.SetFloaterRect(mName, x1, y1, x2, y2);
		}
		
		public string mName;
		/// <summary>
		/// Changed only by this object's own calls and never read back from the host.
		/// </summary>
		public bool mVisible;
	}
}
