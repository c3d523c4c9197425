// Stand-in for Internet Explorer's HTML DOM (the mshtml interop assembly). Only the members that
// GalroNex calls are declared; the classes that implement them parse pages with HtmlAgilityPack.
using System;
using System.Collections;

namespace mshtml
{
	public interface IHTMLDocument2
	{
		IHTMLElement body { get; }
		IHTMLSelectionObject selection { get; }
		IHTMLFramesCollection2 frames { get; }
		IHTMLWindow2 parentWindow { get; }
		IHTMLElementCollection all { get; }
		string url { get; set; }
		// The object whose DISPID 0 method is called on a mouse-down in the page.
		object onmousedown { get; set; }
		void write(params object[] psarray);
		void close();
	}

	public interface IHTMLElement
	{
		string tagName { get; }
		object document { get; }
		IHTMLElement parentElement { get; }
		// An IHTMLElementCollection of the element's child elements.
		object children { get; }
		string innerText { get; }
		string outerHTML { get; }
		object getAttribute(string strAttributeName, int lFlags = 0);
		void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1);
		bool contains(IHTMLElement pChild);
		void click();
	}

	public interface IHTMLElementCollection : IEnumerable
	{
	}

	public interface IHTMLSelectionObject
	{
		// "None" or "Text".
		string type { get; }
		object createRange();
		void empty();
		void clear();
	}

	public interface IHTMLTxtRange
	{
		string text { get; }
		IHTMLElement parentElement();
		void moveToElementText(IHTMLElement element);
		void select();
		IHTMLTxtRange duplicate();
		bool inRange(IHTMLTxtRange Range);
		bool findText(string String, int count = 0, int Flags = 0);
	}

	public interface IHTMLWindow2
	{
		IHTMLEventObj @event { get; }
		IHTMLDocument2 document { get; }
	}

	public interface IHTMLEventObj
	{
		IHTMLElement srcElement { get; }
	}

	public interface IHTMLFramesCollection2
	{
		int length { get; }
		object item(ref object pvarIndex);
	}

	public struct tagPOINT
	{
		public int x;
		public int y;
	}

	public struct tagMSG
	{
		public IntPtr hwnd;
		public uint message;
		public IntPtr wParam;
		public IntPtr lParam;
		public uint time;
		public tagPOINT pt;
	}

	// The host's UI handler: the control asks the form that hosts it for this interface.
	// ShowContextMenu gets the screen point and, as pdispReserved, the element under the mouse;
	// S_OK (0) means the host handled it. TranslateAccelerator gets a WM_KEYDOWN with the key code
	// in wParam; S_OK means handled, S_FALSE (1) lets the page have the key.
	public interface IDocHostUIHandler
	{
		int ShowContextMenu(uint dwID, ref tagPOINT ppt, object pcmdtReserved, object pdispReserved);
		int TranslateAccelerator(ref tagMSG lpMsg, ref Guid pguidCmdGroup, uint nCmdID);
	}
}
