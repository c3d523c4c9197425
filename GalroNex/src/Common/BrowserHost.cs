using System;
using System.Drawing;
using System.Windows.Forms;
using mshtml;

namespace GalroNex.Common
{
	/// <summary>
	/// A form that hosts the web browser control. The control asks its form for the UI handler:
	/// a right-click in the page shows the menu that GetContextMenu returns, and a Ctrl+letter in
	/// the page goes to OnControlKey.
	/// </summary>
	public class BrowserHost : Form, IDocHostUIHandler
	{
		const int S_OK = 0;
		const int S_FALSE = 1;
		const uint WM_KEYDOWN = 0x0100;

		/// <summary>
		/// The menu to show at the point (screen coordinates) over the element, or null for none.
		/// </summary>
		protected virtual ContextMenu GetContextMenu(Point p, IHTMLElement element)
		{
			return null;
		}

		/// <summary>
		/// A Ctrl+letter pressed in the page, as the letter's key code. True when handled.
		/// </summary>
		public virtual bool OnControlKey(int key)
		{
			return false;
		}

		int IDocHostUIHandler.ShowContextMenu(uint dwID, ref tagPOINT ppt, object pcmdtReserved, object pdispReserved)
		{
			Point p = new Point(ppt.x, ppt.y);
			ContextMenu menu = GetContextMenu(p, pdispReserved as IHTMLElement);
			if (menu != null)
				menu.Show(this, PointToClient(p));
			return S_OK;
		}

		int IDocHostUIHandler.TranslateAccelerator(ref tagMSG lpMsg, ref Guid pguidCmdGroup, uint nCmdID)
		{
			if (lpMsg.message == WM_KEYDOWN && (Control.ModifierKeys & Keys.Control) == Keys.Control
				&& OnControlKey((int)lpMsg.wParam))
				return S_OK;
			return S_FALSE;
		}
	}
}
