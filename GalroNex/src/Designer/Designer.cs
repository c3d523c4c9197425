using System;
using System.Threading;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using mshtml;
using SHDocVw;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using GalroNex.Common;

namespace GalroNex.Designer
{
	////////////////////////////////////////////////////////////////////////
	///////////////////// DESIGNER

	public partial class Designer : GalroNex.Common.BrowserHost, DWebBrowserEvents
	{

		/// <summary>
		/// These are the values for currentMode. Before the first SwitchMode call, currentMode is
		/// 0, which matches none of them.
		/// </summary>
		public static int MODE_BROWSE = 1;
		public static int MODE_RECORDING = 2;
		public static int MODE_DESIGNING = 3;
		public static int MODE_DESIGNING_PLAY = 4;

		private IHTMLDocument2 documentObject = null;

		// Previously there were multiple groups and now there is only one and the whole tree uses it.
		// Array of all group objects.
		private PageModel [] groupObjects;
		// Pointer to current group object.
		private PageModel groupObject = null;

		// By default the Filter window (field list) has a small size font.
		// This variable keeps the original font.
		private Font normalFont = null;
		// Smaller than normalFont
		private Font smallFont;

		public int currentMode = 0;
		private bool navigatedWithModel = false;
		private bool flagContentMenu = false;
		/// <summary>
		/// While this is non-zero, the browser context menu shows only items whose text starts with
		/// "Sel".
		/// </summary>
		private int trainingState = 0;

		private IHTMLElement rmbHitElement = null;//Hit element for RMB context menu
		private string strFrameMapping = null;// "full_url:dataframe_url" or "full_url:-1"

		// Element the last mouse down event occurred on, and its time
		private IHTMLElement rmbAction_SourceElement = null;
		private IHTMLElement toRecHTMLElement = null;
		private DateTime toRecHTMLElementTime;

		//
		//Special case: Navigation to a new page as a result of frame
		//operations(submit call) went cancelled the reason is
		//that this page was selected for mapping in a browser usual context menu,
		//but copy of data is not FRAMESET type.(It's normal copy)
		//It's due to submit result and selection should not be changed.

		private bool blockSetupContextMenu = false;

		//If this flag is set we ignore the content of BeforeNavigate()
		//since it's initiated by Designer
		public bool ignoreRecordingBeforeNavigate = false;

		// All the variants within one "record"
		private ArrayList variants = new ArrayList();

		// All the fields for one variant.
		private ArrayList fields = new ArrayList();

		// All the variant objects for one variant.
		private ArrayList variantObjects = new ArrayList();

		// All the map elements (action info) for one variant.
		private ArrayList mapList = new ArrayList();

		private ArrayList actionList = new ArrayList();

		// Browser event sink connection
		private UCOMIConnectionPoint connectionPoint;
		/// <summary>
		/// -1 means no event sink connection is registered.
		/// </summary>
		private int cookie = -1;

		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.Panel panelBrowserAndScript;
		private GalroNex.Designer.ElementTreeView treeView;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private GalroNex.Designer.FieldsListView panelFields;
		private AxSHDocVw.AxWebBrowser axWebBrowser;
		private System.Windows.Forms.ToolBar toolBarButtons;
		private System.Windows.Forms.Panel panelToolBar;
		private System.Windows.Forms.ToolBar toolBarAddress;
		private System.Windows.Forms.Button btnGo;
		private System.Windows.Forms.TextBox txtURL;
		private System.Windows.Forms.ToolBarButton menuNew;
		private System.Windows.Forms.ToolBarButton menuOpen;
		private System.Windows.Forms.ToolBarButton menuSaveAs;
		private System.Windows.Forms.Panel panelAddress;
		private System.Windows.Forms.Label labelAddress;
		private System.Windows.Forms.ContextMenu browserContextMenu;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ImageList imageList2;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel1;
		private GalroNex.Designer.FilterGrid filterGrid;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.RadioButton radioButton1;
		private System.Windows.Forms.RadioButton radioButton2;
		private System.Windows.Forms.RadioButton radioButton3;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.MenuItem menuItem11;
		private System.Windows.Forms.MenuItem menuItem12;
		private System.Windows.Forms.NumericUpDown maxPages;
		private System.Windows.Forms.Label maxPagesLabel1;
		private System.Windows.Forms.Label maxPagesLabel2;
		private System.Windows.Forms.MenuItem menuItem13;
		private System.Windows.Forms.MenuItem menuItem14;
		private System.Windows.Forms.MenuItem menuItem15;
		private System.Windows.Forms.HelpProvider helpProvider;
		private System.Windows.Forms.MenuItem menuItem16;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton toolBarButton2;
		private System.Windows.Forms.ToolBarButton modeBrowse;
		private System.Windows.Forms.ToolBarButton modeRecord;
		private System.Windows.Forms.ToolBarButton modeDesigning;
		private System.Windows.Forms.ToolBarButton menuItemAddGroup;
		private System.Windows.Forms.ToolBarButton b_back;
		private System.Windows.Forms.ToolBarButton b_forward;
		private System.Windows.Forms.Panel designMenu;
		private System.Windows.Forms.Splitter splitter;
		private System.Windows.Forms.Panel linkBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.LinkLabel linkLabelVariant1;
		private System.Windows.Forms.LinkLabel linkLabelVariant2;
		private System.Windows.Forms.LinkLabel linkLabelVariant3;
		private System.Windows.Forms.LinkLabel linkLabelVariant4;
		private System.Windows.Forms.LinkLabel linkLabelVariant5;
		private System.Windows.Forms.LinkLabel linkLabelVariant6;
		private System.Windows.Forms.LinkLabel linkLabelVariant7;
		private System.Windows.Forms.LinkLabel linkLabelVariant8;
		private System.Windows.Forms.LinkLabel linkLabelVariant9;
		private System.Windows.Forms.LinkLabel linkLabelVariant10;
		private System.Windows.Forms.ContextMenu browserContextMenuBlank;
		private System.Windows.Forms.Button buttonAddVariant;
		private System.Windows.Forms.Button buttonRemoveVariant;
		private System.Windows.Forms.ContextMenu browserContextMenu4Record;
		private System.Windows.Forms.MenuItem menuItem17;
		private System.Windows.Forms.Timer timerRecord;
		private System.Windows.Forms.ContextMenu browserContextMenuFrameset;
		private System.Windows.Forms.MenuItem menuItem18;
		private System.Windows.Forms.MenuItem menuItem19;
		private System.Windows.Forms.MenuItem menuItemAssignPsw;
		private System.Windows.Forms.MenuItem menuItemChangePsw;
		private System.Windows.Forms.MenuItem menuItemRemovePsw;
		private System.Windows.Forms.LinkLabel[] variantLinks;

		private void UpdateSecurityMenu()
		{
			//Now check password is specified
			if (GalroNex.Common.Password.passwordCheckingNeeded)
			{
				//Password is specified
				this.menuItemAssignPsw.Visible = false;
				// Exactly one state is shown at a time: Assign when no password is set, and Change
				// plus Remove when one is.
				this.menuItemChangePsw.Visible = true;
				this.menuItemRemovePsw.Visible = true;
			}
			else
			{
				this.menuItemAssignPsw.Visible = true;
				this.menuItemChangePsw.Visible = false;
				this.menuItemRemovePsw.Visible = false;
			}
		}

		protected override void OnResize(EventArgs e)
		{
			float point = Font.GetHeight();

			Size s = base.Size;
			Size s1 = new Size();

			// The margins scale with the font height. For example, with point = 16, the width
			// margin is (int)12.85 = 12 and the height margin is (int)102.8 = 102.
			s1.Width = s.Width - 2 * this.panelBrowserAndScript.Location.X - (int)(0.8032002518064917 * point);
			s1.Height = s.Height - this.panelBrowserAndScript.Location.Y - (int)(6.4256020144519335 * point);
			this.panelBrowserAndScript.Size = s1;

			Size s2 = new Size();
			s2.Width = s.Width - 2 * this.tabControl.Location.X - (int)(0.8032002518064917 * point);
			s2.Height = s.Height - this.tabControl.Location.Y - (int)(2.89152090650337 * point);
			this.tabControl.Size = s2;

			Size s3 = this.panel1.Size;
			// panel1 takes half the tab control height, less a small font-scaled gap; with point =
			// 16 the gap is (int)6.43 = 6.
			s3.Height = this.tabControl.Size.Height / 2 - (int)(0.40160012590324584 * point);
			this.panel1.Size = s3;
		}

		private void panel_SizeChanged(object sender, System.EventArgs e)
		{
			float point = Font.GetHeight();

			Size s = base.Size;
			Size s1 = new Size();

			// This repeats the first sizing step of OnResize, so the two must be kept in step.
			s1.Width = s.Width - 2 * this.panelBrowserAndScript.Location.X - (int)(0.8032002518064917 * point);
			s1.Height = s.Height - this.panelBrowserAndScript.Location.Y - (int)(6.4256020144519335 * point);
			this.panelBrowserAndScript.Size = s1;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// A cookie of -1 means the event sink was never advised. Resetting it afterwards
				// keeps a second Dispose call from unadvising twice.
				if (-1 != cookie)
					connectionPoint.Unadvise(cookie);
				cookie = -1;
				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		// Main entry point for executable.
		[STAThread]
		static void Main()
		{
			try
			{
				// если включена защита, то запрашиваем пароль
				if (GalroNex.Common.Password.passwordCheckingNeeded)
				{
					// When a password is set, the designer window is never created unless the
					// check dialog reports a successful login.
					CheckPsw checkPasswordDlg = new CheckPsw();
					checkPasswordDlg.ShowDialog();
					if (checkPasswordDlg.login_ok == false)
						return;
				}
				Application.Run(new Designer());
			}
			catch (Exception ex)
			{
				// The failure is shown before the program ends.
				MessageBox.Show(ex.Message, "GalroNex Designer", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void contextMenuAddGroup_Click(object sender, System.EventArgs e)
		{
			treeView.AddGroup();
		}

		private void contextMenuAddElement_Click(object sender, System.EventArgs e)
		{
			treeView.AddElement(rmbHitElement);
		}

		private void contextMenuSelectField_Click(object sender, System.EventArgs e)
		{
			treeView.SelectElement(rmbHitElement);
		}

		// BrowserContextMenu is the context menu for the browser itself, not a group folder.
		private void browserContextMenu_Popup(object sender, System.EventArgs e)
		{
			// Enable or disable based on whether a document is loaded.
			bool b = documentLoaded();
			foreach (MenuItem m in browserContextMenu.MenuItems)
			{
				m.Enabled = b;

				// While a training state is set, only the "Sel..." items stay visible
				if (trainingState == 0 ||
					m.Text.StartsWith("Sel"))
					m.Visible = true;
				else
					m.Visible = false;
			}
		}

		// Overrides method of base.
		// Called when the right mouse button is pressed over the browser.
		// Chooses context menu to show based on mode and hit element.
		protected override System.Windows.Forms.ContextMenu GetContextMenu(System.Drawing.Point p, IHTMLElement element)
		{
			IHTMLDocument2 document = (IHTMLDocument2) axWebBrowser.Document;

			if (currentMode == MODE_DESIGNING)
			{
				// A right-click on the bare BODY with no text selected gets the blank menu. Any
				// other element, or any active selection, gets a mapping menu.
				if (element.tagName != "BODY" || document.selection.type != "None")
				{
					// Save hit element since it will be used later.
					rmbHitElement = element;

					// Check on frames
					if (document.body.tagName.Equals("FRAMESET"))
					{
						// flagContentMenu is a one-shot. The frames warning is shown once and
						// returns no menu; after that the frameset menu is offered.
						if (flagContentMenu)
						{
							MessageBox.Show(this, "This page contains frames.\n\nBefore you start mapping, you will need \nto select the frame containing the data. \n\nRight-mouse click over the data you want \nto map and click on the menu\n\n'Select frame containing data'", "Page contains frames", MessageBoxButtons.OK, MessageBoxIcon.Information);
							flagContentMenu = false;
							return null;
						}
						else
							return browserContextMenuFrameset;
					}
					else
						return browserContextMenu;
				}
				else return browserContextMenuBlank;
			}
			else return browserContextMenu4Record;
		}

		public bool NavigateWithModel(string url)
		{
			// This is called when the user enters text for the browser
			// address or changes it via "back" or "forward".
			navigatedWithModel = true;

			bool ok = true;
			// A null URL still marks the navigation as model-driven but loads nothing, and the
			// call reports success.
			if (url != null)
				ok = Navigate(url);
			return ok;
		}

		private bool CheckConnection()
		{
			if (Connection.Connect() == false)
			{
				MessageBox.Show("Internet connection is not established. Please establish an Internet connection and try again.", "GalroNex Designer", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			return true;
		}

		private bool Navigate(string url)
		{
			// When offline, nothing is navigated and the ignore flag is left untouched.
			if (CheckConnection() == false)
				return false;
			// This causes BeforeNavigate to be called, where we do the actual work.
			ignoreRecordingBeforeNavigate = true;
			object o = null;
			axWebBrowser.Navigate(url, ref o, ref o, ref o, ref o);

			WaitCursor(true);

			return true;
		}

		/// <summary>
		/// A script counts as loaded exactly when a current group object exists.
		/// </summary>
		private bool documentLoaded()
		{
			if (groupObject == null)
				return false;
			else
				return true;
		}

		private void toolBarAddress_Resize(object sender, System.EventArgs e)
		{
			// Make the text entry box as long as possible.
			Size s = this.txtURL.Size;
			Point p = this.txtURL.Location;
			// The address box fills the space between the label and the Go button, with a 10-pixel
			// gap on each side.
			p.X = this.labelAddress.Location.X + this.labelAddress.Size.Width + 10;
			s.Width = this.btnGo.Location.X - p.X - 10;
			this.txtURL.Size = s;
			this.txtURL.Location = p;
		}

		private void OpenFile(string fileName)
		{
			OpenFile(fileName, true);
		}

		private void menuOpen_Click(object sender, System.EventArgs e)
		{
			if (!DiscardChanges("Open Script"))
				return;

			DlgOpen dialog = new DlgOpen();
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				OpenFile(dialog.fileName);
			}
		}

		private void menuSaveAs_Click(object sender, System.EventArgs e)
		{
			// Save As and Save share one handler.
			menuSave_Click(null, null);
		}

		private void menuNew_Click(object sender, System.EventArgs e)
		{
			if (!DiscardChanges("New Script"))
				return;
			NewScript();
		}

		private void NewScript()
		{
			NewScript(true);
		}

		private void toolBarButtons_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if (e.Button.Equals(this.menuNew))
				menuNew_Click(sender, e);
			else if (e.Button.Equals(this.menuOpen))
				menuOpen_Click(sender, e);
			else if (e.Button.Equals(this.menuSaveAs))
			{
				// The toolbar save does nothing until a script (group object) exists.
				if (documentLoaded())
					menuSave_Click(sender, e);
			}
			else if(e.Button.Equals(this.modeBrowse))
				SwitchMode(MODE_BROWSE);
			else if(e.Button.Equals(this.modeDesigning))
			{
				SwitchMode(MODE_DESIGNING);
				// On entering design mode, the current address text becomes the script's client
				// name.
				if (groupObject != null)
					groupObject.clientName = this.txtURL.Text;
			}
			else if(e.Button.Equals(this.modeRecord))
				SwitchMode(MODE_RECORDING);
			else if(e.Button.Equals(this.b_back))
			{
				try
				{
					axWebBrowser.GoBack();
				}
				catch(Exception)
				{
				}
			}
			else if(e.Button.Equals(this.b_forward))
			{
				try 
				{
					axWebBrowser.GoForward();
				}
				catch(Exception)
				{
				}
			}
		}

		private void SwitchMode(int newMode)
		{
			if (newMode == MODE_BROWSE)
			{
				timerRecord_Off();

				// The discard prompt appears only when leaving design or record mode with a script
				// loaded. Answering No un-pushes the button and leaves the mode unchanged.
				if (currentMode == MODE_DESIGNING || currentMode == MODE_RECORDING)
				{
					if (groupObject != null)
					{
						if (MessageBox.Show("Do you want to discard the current script?", "Set Browse Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
						{
							modeBrowse.Pushed = false;
							return;
						}

						NewScript(false);	// Discard map info and clear out browser
					}
				}

				modeBrowse.Pushed = true;
				modeDesigning.Pushed = false;
				modeRecord.Pushed = false;
				treeView.Width = 0;
				splitter.Width = 0;
				b_back.Visible = true;
				b_forward.Visible = true;
				designMenu.Visible = false;
				menuItemAddGroup.Visible = true;
				splitter.Visible = false;
				currentMode = MODE_BROWSE;
			}
			else if (newMode == MODE_DESIGNING)
			{
				timerRecord_Off();

				modeBrowse.Pushed = false;
				modeDesigning.Pushed = true;
				modeRecord.Pushed = false;

				// In design mode the tree takes a quarter of the panel width; for example, an
				// 800-pixel panel gives a 200-pixel tree.
				treeView.Width = this.panelBrowserAndScript.Width / 4;
				splitter.Width = 7;

				b_back.Visible = false;
				b_forward.Visible = false;
				menuItemAddGroup.Visible = false;
				designMenu.Visible = true;

				splitter.Visible = true;
				currentMode = MODE_DESIGNING;
				if (groupObjects == null)
					CreateModel();
			}
			else if (newMode == MODE_RECORDING)
			{
				// No recording on top of an open script. Start over.
				if (currentMode == MODE_DESIGNING && groupObject != null)
				{
					if (MessageBox.Show("Do you want to discard the current script and start a new script?", "Set Record Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
					{
						modeRecord.Pushed = false;
						return;
					}

					// Also discards everything
					NewScript(false);
				}

				timerRecord_On();

				modeBrowse.Pushed = false;
				modeDesigning.Pushed = false;
				modeRecord.Pushed = true;
				treeView.Width = 0;
				splitter.Width = 0;
				b_back.Visible = false;
				b_forward.Visible = false;
				menuItemAddGroup.Visible = false;
				designMenu.Visible = false;
				splitter.Visible = false;

				// The recorded path starts at the page shown, if there is one (a discarded script's
				// page is being cleared).
				if (currentMode != MODE_RECORDING)
				{
					recordedPath.Clear();
					if (currentMode != MODE_DESIGNING && documentObject != null && documentObject.url != "about:blank")
						recordedPath.AddLeg(documentObject.url, null, null);
				}
				currentMode = MODE_RECORDING;
			}
		}

		private void Designer_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (!DiscardChanges("Close Designer"))
			{
				e.Cancel = true;
				return;
			}

			// The window geometry is saved only after the user has agreed to discard changes, so a
			// cancelled close writes nothing.
			RegistryKey toKey = GalroNex.Common.Constants.registryKeyRoot.CreateSubKey("Location");
			toKey.SetValue("X", this.Location.X);
			toKey.SetValue("Y", this.Location.Y);
			toKey.SetValue("Width", this.Size.Width);
			toKey.SetValue("Height", this.Size.Height);
			toKey.Close();
		}

		/// <summary>
		/// This returns true when there are no unsaved changes or the user agrees to discard them,
		/// and false only when the user answers No.
		/// </summary>
		private bool DiscardChanges(string title)
		{
			// Is there anything to discard?
			if (treeView.scriptChanged)
				if (MessageBox.Show("Do you want to discard changes to the current script?", title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
					return false;
			return true;	// Yes, go ahead and discard
		}

		private void menuExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void menuExport_Click(object sender, System.EventArgs e)
		{
			ExportImport.Export();
		}

		private void menuImport_Click(object sender, System.EventArgs e)
		{
			ExportImport.Import();
		}

		//Inside the system defined event(DocumentComplete) to record
		//a navigation processing we should check current mode.
		public void FrameBeforeNavigate(string URL, int Flags, string TargetFrameName, ref object PostData, string Headers, ref bool Cancel)
		{
			if (currentMode == MODE_RECORDING)
			{
				// The document stays null when no INPUT, IMG or A element has been captured by
				// DefaultMethod.
				IHTMLDocument2 document = null;
				if (toRecHTMLElement != null)
					document = (IHTMLDocument2)toRecHTMLElement.document;

				// A frame navigation uses the document of the last recorded element rather than
				// the top document. If nothing has been recorded yet, the document is null and no
				// selection is cleared.
				Cancel = BeforeNavigateProcessing(document, URL, Flags, TargetFrameName, PostData, Headers);
			}
		}

		public void BeforeNavigate(string URL, int Flags, string TargetFrameName, ref object PostData, string Headers, ref bool Cancel)
		{

			//Get a current document. We will need it if this navigation belongs
			//to recording mode. The best way is to use the Document property of the 
			//Web form control. It is initialized after FrameBeforeNavigate method
			//was called.
			IHTMLDocument2 document = (IHTMLDocument2) axWebBrowser.Document;

			Cancel = BeforeNavigateProcessing(document, URL, Flags, TargetFrameName, PostData, Headers);
		}

		//This is a common method for BeforeNavigate and FrameBeforeNavigate
		//to record and play a navigation processing
		//It's important to have correct 'document' type
		private bool BeforeNavigateProcessing(IHTMLDocument2 document, string URL, int Flags, string TargetFrameName, object PostData, string Headers)
		{

			//Make sure any selection is cancel here
			//when a navigation operation is issued(BeforeNavigate event)
			//I have figured out that without doing it on a Browser Page
			//there may exist TEXT SELECTION that will be inherited
			//by the new page from an old one. It's several runs that
			//browser copies a selection information. We will do it
			//explicitly
			if (document != null)
				document.selection.empty();

			if (currentMode == MODE_RECORDING)
			{
				//'document' parameter maybe is not initialized it's equal to null
				RecordNavigation(document, URL, Flags, TargetFrameName, PostData, Headers);
			}

			bool cancel = false;

			//---]The content part of BeforeNavigate()
			//If we're not already doing an ignored first-time load, and design is on, do
			//a normal navigate. Else do this part (to ignore the navigate action involed in
			//loading the foriegn browser object, and do the navigation ourselves).
			if (!ignoreRecordingBeforeNavigate  && currentMode == MODE_DESIGNING)
			{
				// In design mode, any navigation the designer did not start itself (a clicked link
				// or submitted form) is cancelled, so the page being mapped stays in place.
				cancel = true;
			}

			// The flag covers one BeforeNavigate only. It is reset here so that the next
			// user-initiated navigation is handled normally again.
			if (ignoreRecordingBeforeNavigate)
			{
				WaitCursor(true);
				ignoreRecordingBeforeNavigate = false;
			}
			return cancel;
		}

		public void PropertyChange(string Property)
		{
		}

		public void NavigateComplete(string URL)
		{
		}

		public void WindowActivate()
		{
		}

		public void NewWindow(string URL, int Flags, string TargetFrameName,
			ref object PostData, string Headers, ref bool Processed)
		{
		}

		public void FrameNewWindow(string URL, int Flags, string TargetFrameName,
			ref object PostData, string Headers, ref bool Processed)
		{
		}

		public void TitleChange(string Text)
		{
		}

		public void DownloadBegin()
		{
		}

		public void DownloadComplete()
		{
		}

		public void WindowMove()
		{
		}

		public void WindowResize()
		{
		}

		public void Quit(ref bool Cancel)
		{
		}

		public void ProgressChange(int Progress, int ProgressMax)
		{
		}

		public void StatusTextChange(string Text)
		{
		}

		public void CommandStateChange(int Command, bool Enable)
		{
		}

		public void FrameNavigateComplete(string URL)
		{
		}

		private void txtURL_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Enter key, go
			if (e.KeyChar == '\r')
			{
				// Enter in the address box acts like Go and is marked handled so the key is not
				// processed further.
				btnGo_Click(sender, e);
				e.Handled = true;
			}
		}

		public FilterGrid GetFilterGrid() { return this.filterGrid; }

		private void ShowMaxPages(bool show)
		{
			this.maxPages.Visible = show;
			this.maxPagesLabel1.Visible = show;
			this.maxPagesLabel2.Visible = show;
		}

		private void WaitCursor(bool wait)
		{
			if (wait)
			{
				Cursor.Current = Cursors.WaitCursor;
				treeView.Cursor = Cursors.WaitCursor;
				panelAddress.Cursor = Cursors.WaitCursor;
				panelFields.Cursor = Cursors.WaitCursor;
				panel2.Cursor = Cursors.WaitCursor;
			}
			else
			{
				Cursor.Current = Cursors.Default;
				treeView.Cursor = Cursors.Default;
				panelAddress.Cursor = Cursors.Default;
				panelFields.Cursor = Cursors.Default;
				panel2.Cursor = Cursors.Default;
			}
		}

		private void menuAbout_Click(object sender, System.EventArgs e)
		{
			AboutDlg ad = new AboutDlg();
			ad.ShowDialog();
		}

		private void menuContent_Click(object sender, System.EventArgs e)
		{
			Help.ShowHelp(this, "GalroNex.chm");
		}

		private void menuHelpIndex_Click(object sender, System.EventArgs e)
		{
			Help.ShowHelpIndex(this, "GalroNex.chm");
		}

		private void axWebBrowser_NewWindow2(object sender, AxSHDocVw.DWebBrowserEvents2_NewWindow2Event e)
		{
			// New windows are always cancelled, so all browsing stays inside the hosted control.
			e.cancel = true;
		}

		////////////////////////////////////////////////////////////////////////////
		////////////////////////////////////////////////////////////////////////////
		////////////////////////////////////////////////////////////////////////////
		private void treeView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			treeView.ElementTreeView_KeyDown(sender, e);
		}

		/// <summary>
		/// This assumes groupObjects is non-empty. With zero groups, the last index passed on would
		/// be -1. Links beyond groupObjects.Length are hidden, and at most variantLinks.Length can
		/// be shown.
		/// </summary>
		private void AdjustVariantLinks()
		{
			// Show links for 1 per variant, hide rest, up to 10 possible.
			for (int i = 0; i < variantLinks.Length; i++)
				variantLinks[i].Visible = (i < groupObjects.Length);

			// Visible only if there is more than 1 variant
			linkBox.Visible = (groupObjects.Length > 1);

			// After adding (or removing) a variant, switch to last variant.
			VariantLinkClicked(groupObjects.Length - 1);
		}

		private void linkLabelVariant1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			VariantLinkClicked(0);
		}

		private void linkLabelVariant2_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			VariantLinkClicked(1);
		}

		private void linkLabelVariant3_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			VariantLinkClicked(2);
		}

		private void linkLabelVariant4_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			VariantLinkClicked(3);
		}

		private void linkLabelVariant5_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			VariantLinkClicked(4);
		}

		private void linkLabelVariant6_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			VariantLinkClicked(5);
		}

		private void linkLabelVariant7_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			VariantLinkClicked(6);
		}

		private void linkLabelVariant8_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			VariantLinkClicked(7);
		}

		private void linkLabelVariant9_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			VariantLinkClicked(8);
		}

		private void linkLabelVariant10_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			VariantLinkClicked(9);
		}

		// Default dispatch method, called for document events.
		// While recording, saves the element the user acted on and the time.
		[DispId(0)] //#0
		public void DefaultMethod()
		{
			// To trap inside a frameset, have to cycle thru each frame and
			// check its event.srcElement, if it exists.
			if (currentMode == MODE_RECORDING)
			{
				IHTMLWindow2 window = null;

				// A frameset page has no event of its own, so each child frame window is checked
				// for an event instead.
				if (documentObject.body.tagName == "FRAMESET")
				{
					IHTMLFramesCollection2 framesCollection = documentObject.frames;
					for (int i = 0; i < framesCollection.length; i++)
					{
						object varIndex = i;

						// Get window from frame. What about IFRAMES?
						window = (IHTMLWindow2)framesCollection.item(ref varIndex);

						// If there was a recent mousedown, save the element it occurred on.
						if (window != null && window.@event != null)
						{
							// Obtain the frame to which the user's event occurred.
							IHTMLElement element = window.@event.srcElement;
							// Only the first frame that has a pending event is examined. If its
							// source is not INPUT, IMG or A, the loop stops without recording and
							// the later frames are skipped.
							if (element.tagName != "INPUT" && element.tagName != "IMG" && element.tagName != "A")
								break;

							// The element and its time are stored together so that recording can
							// pair a navigation with the click that caused it.
							toRecHTMLElement = element;
							toRecHTMLElementTime = System.DateTime.Now;
							break;
						}
					}
				}
				else
				{
					window = documentObject.parentWindow;
					if (window.@event != null)
					{
						IHTMLElement element = window.@event.srcElement;
						// Only inputs, images and anchors are captured. Clicks on other elements
						// leave the previous toRecHTMLElement in place.
						if (element.tagName == "INPUT" || element.tagName == "IMG" || element.tagName == "A")
						{
							// Save the element and time of mouse down event.
							toRecHTMLElement = element;
							toRecHTMLElementTime = System.DateTime.Now;
						}
					}
				}
			}
		}

		private void buttonRemoveVariant_Click(object sender, System.EventArgs e)
		{
			RemoveVariant();
		}

		private void buttonAddVariant_Click(object sender, System.EventArgs e)
		{
			AddVariant();
		}

		// Overrides the BrowserHost method.
		public override bool OnControlKey(int key)
		{
			// The key is the letter's virtual-key code, the Keys value of the same name (the ASCII
			// value of the uppercase letter).
			if (key == (int)Keys.O)	// ctrl-O
			{
				menuOpen_Click(null, null);
				return true;
			}
			if (key == (int)Keys.N)	// ctrl-N
			{
				menuNew_Click(null, null);
				return true;
			}
			if (key == (int)Keys.A)	// ctrl-A
			{
				// Ctrl-A goes through menuSaveAs_Click, which forwards to the same save handler as
				// Ctrl-S.
				menuSaveAs_Click(null, null);
				return true;
			}
			if (key == (int)Keys.S)	// ctrl-S
			{
				menuSave_Click(null, null);
				return true;
			}
			return false;
		}

		private void timerRecord_Tick(object sender, System.EventArgs e)
		{
			// The record button blinks by swapping image 4 and image 8 on each tick.
			// timerRecord_Off always restores image 4, so recording never stops on the highlighted
			// frame.
			if (this.modeRecord.ImageIndex == 4)
				this.modeRecord.ImageIndex = 8;
			else
				this.modeRecord.ImageIndex = 4;
		}

		private void timerRecord_On()
		{
			this.timerRecord.Enabled = true;
		}

		private void timerRecord_Off()
		{
			this.timerRecord.Enabled = false;
			this.modeRecord.ImageIndex = 4;
		}

		private void menuItemAssignPsw_Click(object sender, System.EventArgs e)
		{
			GalroNex.Designer.AssignPsw apd = new GalroNex.Designer.AssignPsw();
			if (apd.ShowDialog(this) == DialogResult.OK)
			{
				// Refresh the Security menu
				UpdateSecurityMenu();
			}
		}

		private void menuItemRemovePsw_Click(object sender, System.EventArgs e)
		{

			// The password dialogs refresh the Security menu only when closed with OK. Change
			// leaves the menu as it is, since a password stays set.
			GalroNex.Designer.RemovePsw rp = new GalroNex.Designer.RemovePsw(true);
			if (rp.ShowDialog(this) == DialogResult.OK)
			{
				// Refresh the Security menu
				UpdateSecurityMenu();
			}
		}

		private void menuItemChangePsw_Click(object sender, System.EventArgs e)
		{
			GalroNex.Designer.ChangePsw cp = new GalroNex.Designer.ChangePsw();
			cp.ShowDialog(this);
		}

	}
}
