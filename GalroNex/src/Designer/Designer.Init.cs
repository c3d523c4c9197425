/*
 * Builds the designer's main window in code: menus, tool bars, the address bar, the browser tab
 * with the element tree and variant controls, and the fields tab with the filter grid. The
 * constructor then collects the variant links and sets the fonts. It gives the grid a window and
 * attaches this form to the browser's events. Last it restores the saved geometry and starts in
 * browse mode.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using SHDocVw;
using GalroNex.Common;

namespace GalroNex.Designer
{
	public partial class Designer
	{
		public Designer()
		{
			InitializeComponent();

			// This must follow InitializeComponent, which creates these links; index i holds the
			// link for variant i+1.
			variantLinks = new LinkLabel[] { linkLabelVariant1, linkLabelVariant2, linkLabelVariant3, linkLabelVariant4, linkLabelVariant5,
				linkLabelVariant6, linkLabelVariant7, linkLabelVariant8, linkLabelVariant9, linkLabelVariant10 };
			treeView.webBrowser1 = axWebBrowser;

			normalFont = panelFields.Font;
			// The fields panel uses a font one point smaller, so a 9-point form font gives 8.
			smallFont = new Font(normalFont.FontFamily, normalFont.Size - 1);
			panelFields.Font = smallFont;
			// The grid keeps its rows in step with the table only once it has a window, so it gets
			// one before any row is added (the Fields tab may never be shown).
			IntPtr gridWindow = filterGrid.Handle;
			filterGrid.Init();

			// Advise the browser's events to this window (BeforeNavigate, FrameBeforeNavigate).
			UCOMIConnectionPointContainer container = (UCOMIConnectionPointContainer)axWebBrowser.GetOcx();
			Guid guid = typeof(DWebBrowserEvents).GUID;
			// connectionPoint and cookie keep the advise alive; the cookie is what identifies this
			// sink to the connection point.
			container.FindConnectionPoint(ref guid, out connectionPoint);
			connectionPoint.Advise(this, out cookie);

			// The geometry that Designer_Closing saved
			RegistryKey fromKey = Constants.registryKeyRoot.OpenSubKey("Location");
			if (fromKey != null)
			{
				this.StartPosition = FormStartPosition.Manual;
				// Each value falls back to the current position or size, and the cast to int needs
				// the stored values to be integers.
				this.Location = new Point((int)fromKey.GetValue("X", Location.X), (int)fromKey.GetValue("Y", Location.Y));
				this.Size = new Size((int)fromKey.GetValue("Width", Size.Width), (int)fromKey.GetValue("Height", Size.Height));
				fromKey.Close();
			}

			UpdateSecurityMenu();
			// Called last, once every control and the browser sink exist.
			SwitchMode(MODE_BROWSE);
		}

		/// <summary>
		/// Makes count blank 16-pixel images and fills only the one at index highlighted, so -1
		/// fills none and (9, 8) fills the ninth.
		/// </summary>
		private static ImageList PlaceholderImages(int count, int highlighted)
		{
			// Blank placeholder art; the highlighted image (the blinking Record button) is filled.
			ImageList list = new ImageList();
			for (int i = 0; i < count; i++)
			{
				Bitmap bitmap = new Bitmap(16, 16);
				if (i == highlighted)
					using (Graphics g = Graphics.FromImage(bitmap))
						g.Clear(Color.Red);
				list.Images.Add(bitmap);
			}
			return list;
		}

		private MenuItem Item(string text, EventHandler handler)
		{
			return new MenuItem(text, handler);
		}

		/// <summary>
		/// The ten variant links are created in a loop, with handler i wired to link i. Of the two
		/// filter radio buttons, only radioButton1 has a CheckedChanged handler, and radioButton2
		/// starts checked.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.imageList1 = PlaceholderImages(9, 8);
			this.imageList2 = PlaceholderImages(7, -1);
			this.helpProvider = new HelpProvider();
			this.helpProvider.HelpNamespace = "GalroNex.chm";

			// Main menu
			this.menuItem2 = Item("&New", new EventHandler(this.menuNew_Click));
			this.menuItem3 = Item("&Open...", new EventHandler(this.menuOpen_Click));
			this.menuItem4 = Item("&Save", new EventHandler(this.menuSave_Click));
			this.menuItem5 = Item("Save &As...", new EventHandler(this.menuSaveAs_Click));
			this.menuItem6 = Item("&Export...", new EventHandler(this.menuExport_Click));
			this.menuItem7 = Item("&Import...", new EventHandler(this.menuImport_Click));
			this.menuItem8 = Item("E&xit", new EventHandler(this.menuExit_Click));
			this.menuItem1 = new MenuItem("&File", new MenuItem[] { menuItem2, menuItem3, menuItem4, menuItem5, new MenuItem("-"), menuItem6, menuItem7, new MenuItem("-"), menuItem8 });
			this.menuItemAssignPsw = Item("&Set Password...", new EventHandler(this.menuItemAssignPsw_Click));
			this.menuItemChangePsw = Item("&Change Password...", new EventHandler(this.menuItemChangePsw_Click));
			this.menuItemRemovePsw = Item("&Reset Password...", new EventHandler(this.menuItemRemovePsw_Click));
			this.menuItem9 = new MenuItem("&Security", new MenuItem[] { menuItemAssignPsw, menuItemChangePsw, menuItemRemovePsw });
			this.menuItem11 = Item("&Contents", new EventHandler(this.menuContent_Click));
			this.menuItem12 = Item("&Index", new EventHandler(this.menuHelpIndex_Click));
			this.menuItem13 = Item("&About GalroNex Designer", new EventHandler(this.menuAbout_Click));
			this.menuItem10 = new MenuItem("&Help", new MenuItem[] { menuItem11, menuItem12, new MenuItem("-"), menuItem13 });
			this.mainMenu = new MainMenu(new MenuItem[] { menuItem1, menuItem9, menuItem10 });

			// Context menus of the page
			this.menuItem14 = Item("Add Group", new EventHandler(this.contextMenuAddGroup_Click));
			this.menuItem15 = Item("Add Field", new EventHandler(this.contextMenuAddElement_Click));
			this.menuItem16 = Item("Select Field", new EventHandler(this.contextMenuSelectField_Click));
			this.browserContextMenu = new ContextMenu(new MenuItem[] { menuItem14, menuItem15, menuItem16 });
			this.browserContextMenu.Popup += new EventHandler(this.browserContextMenu_Popup);
			this.browserContextMenuBlank = new ContextMenu();
			this.browserContextMenu4Record = new ContextMenu();
			this.menuItem18 = Item("Select frame containing data", new EventHandler(this.menuSelectFrame_Click));
			this.browserContextMenuFrameset = new ContextMenu(new MenuItem[] { menuItem18 });

			// Tool bar
			this.menuNew = new ToolBarButton("New");
			this.menuOpen = new ToolBarButton("Open");
			this.menuSaveAs = new ToolBarButton("Save");
			this.toolBarButton1 = new ToolBarButton();
			this.toolBarButton1.Style = ToolBarButtonStyle.Separator;
			this.modeBrowse = new ToolBarButton("Browse");
			this.modeRecord = new ToolBarButton("Record");
			this.modeDesigning = new ToolBarButton("Design");
			this.modeBrowse.Style = this.modeRecord.Style = this.modeDesigning.Style = ToolBarButtonStyle.ToggleButton;
			this.toolBarButton2 = new ToolBarButton();
			this.toolBarButton2.Style = ToolBarButtonStyle.Separator;
			this.b_back = new ToolBarButton("Back");
			this.b_forward = new ToolBarButton("Forward");
			this.menuItemAddGroup = new ToolBarButton();
			this.menuItemAddGroup.Style = ToolBarButtonStyle.Separator;
			this.menuNew.ImageIndex = 0;
			this.menuOpen.ImageIndex = 1;
			this.menuSaveAs.ImageIndex = 2;
			this.modeBrowse.ImageIndex = 3;
			this.modeRecord.ImageIndex = 4;
			this.modeDesigning.ImageIndex = 5;
			this.b_back.ImageIndex = 6;
			this.b_forward.ImageIndex = 7;
			this.toolBarButtons = new ToolBar();
			this.toolBarButtons.Appearance = ToolBarAppearance.Flat;
			this.toolBarButtons.TextAlign = ToolBarTextAlign.Right;
			this.toolBarButtons.ImageList = this.imageList1;
			this.toolBarButtons.Buttons.AddRange(new ToolBarButton[] { menuNew, menuOpen, menuSaveAs, toolBarButton1, modeBrowse, modeRecord, modeDesigning, toolBarButton2, b_back, b_forward, menuItemAddGroup });
			this.toolBarButtons.ButtonClick += new ToolBarButtonClickEventHandler(this.toolBarButtons_ButtonClick);
			this.panelToolBar = new Panel();
			this.panelToolBar.Dock = DockStyle.Top;
			this.panelToolBar.Height = 28;
			this.panelToolBar.Controls.Add(this.toolBarButtons);
			this.timerRecord = new Timer(this.components);
			this.timerRecord.Interval = 500;
			this.timerRecord.Tick += new EventHandler(this.timerRecord_Tick);

			// Address bar
			this.labelAddress = new Label();
			this.labelAddress.Text = "Address";
			this.labelAddress.AutoSize = true;
			this.labelAddress.Location = new Point(4, 6);
			this.txtURL = new TextBox();
			this.txtURL.Location = new Point(60, 3);
			this.txtURL.KeyPress += new KeyPressEventHandler(this.txtURL_KeyPress);
			this.btnGo = new Button();
			this.btnGo.Text = "Go";
			this.btnGo.FlatStyle = FlatStyle.Flat;
			this.btnGo.Size = new Size(40, 22);
			this.btnGo.Dock = DockStyle.Right;
			this.btnGo.Click += new EventHandler(this.btnGo_Click);
			this.toolBarAddress = new ToolBar();
			this.toolBarAddress.Appearance = ToolBarAppearance.Flat;
			this.toolBarAddress.Divider = false;
			this.toolBarAddress.Controls.AddRange(new Control[] { labelAddress, txtURL, btnGo });
			this.toolBarAddress.Resize += new EventHandler(this.toolBarAddress_Resize);
			this.panelAddress = new Panel();
			this.panelAddress.Dock = DockStyle.Top;
			this.panelAddress.Height = 30;
			this.panelAddress.Controls.Add(this.toolBarAddress);

			// Browser tab: the tree, the splitter, the design panel and the browser
			this.axWebBrowser = new AxSHDocVw.AxWebBrowser();
			this.axWebBrowser.Dock = DockStyle.Fill;
			this.axWebBrowser.NewWindow2 += new AxSHDocVw.DWebBrowserEvents2_NewWindow2EventHandler(this.axWebBrowser_NewWindow2);
			this.axWebBrowser.DocumentComplete += new AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEventHandler(this.axWebBrowser_DocumentComplete);
			this.treeView = new ElementTreeView();
			this.treeView.Dock = DockStyle.Left;
			this.treeView.HideSelection = false;
			this.treeView.ImageList = this.imageList2;
			this.treeView.KeyDown += new KeyEventHandler(this.treeView_KeyDown);
			this.splitter = new Splitter();
			this.splitter.Dock = DockStyle.Left;
			this.buttonAddVariant = new Button();
			this.buttonAddVariant.Text = "Add Variant";
			this.buttonAddVariant.FlatStyle = FlatStyle.Flat;
			this.buttonAddVariant.Bounds = new Rectangle(4, 4, 90, 22);
			this.buttonAddVariant.Click += new EventHandler(this.buttonAddVariant_Click);
			this.buttonRemoveVariant = new Button();
			this.buttonRemoveVariant.Text = "Remove Variant";
			this.buttonRemoveVariant.FlatStyle = FlatStyle.Flat;
			this.buttonRemoveVariant.Bounds = new Rectangle(98, 4, 100, 22);
			this.buttonRemoveVariant.Click += new EventHandler(this.buttonRemoveVariant_Click);
			this.label3 = new Label();
			this.label3.Text = "Variant:";
			this.label3.AutoSize = true;
			this.label3.Location = new Point(0, 4);
			this.linkBox = new Panel();
			this.linkBox.Bounds = new Rectangle(400, 4, 300, 22);
			this.linkBox.Visible = false;
			this.linkBox.Controls.Add(this.label3);
			LinkLabelLinkClickedEventHandler[] linkHandlers = { linkLabelVariant1_LinkClicked, linkLabelVariant2_LinkClicked, linkLabelVariant3_LinkClicked,
				linkLabelVariant4_LinkClicked, linkLabelVariant5_LinkClicked, linkLabelVariant6_LinkClicked, linkLabelVariant7_LinkClicked,
				linkLabelVariant8_LinkClicked, linkLabelVariant9_LinkClicked, linkLabelVariant10_LinkClicked };
			LinkLabel[] links = new LinkLabel[10];
			for (int i = 0; i < links.Length; i++)
			{
				links[i] = new LinkLabel();
				links[i].Text = (i + 1).ToString();
				links[i].Bounds = new Rectangle(50 + i * 24, 4, 22, 18);
				links[i].LinkClicked += linkHandlers[i];
				this.linkBox.Controls.Add(links[i]);
			}
			this.linkLabelVariant1 = links[0]; this.linkLabelVariant2 = links[1]; this.linkLabelVariant3 = links[2];
			this.linkLabelVariant4 = links[3]; this.linkLabelVariant5 = links[4]; this.linkLabelVariant6 = links[5];
			this.linkLabelVariant7 = links[6]; this.linkLabelVariant8 = links[7]; this.linkLabelVariant9 = links[8];
			this.linkLabelVariant10 = links[9];
			this.maxPagesLabel1 = new Label();
			this.maxPagesLabel1.Text = "Max pages";
			this.maxPagesLabel1.AutoSize = true;
			this.maxPagesLabel1.Location = new Point(206, 8);
			this.maxPages = new NumericUpDown();
			this.maxPages.Minimum = 1;
			this.maxPages.Maximum = 1000;
			this.maxPages.Value = 10;
			this.maxPages.Bounds = new Rectangle(270, 4, 50, 22);
			this.maxPagesLabel2 = new Label();
			this.maxPagesLabel2.Text = "next pages";
			this.maxPagesLabel2.AutoSize = true;
			this.maxPagesLabel2.Location = new Point(324, 8);
			this.designMenu = new Panel();
			this.designMenu.Dock = DockStyle.Top;
			this.designMenu.Height = 30;
			this.designMenu.Controls.AddRange(new Control[] { buttonAddVariant, buttonRemoveVariant, linkBox, maxPagesLabel1, maxPages, maxPagesLabel2 });
			this.panel2 = new Panel();
			this.panel2.Dock = DockStyle.Fill;
			this.panel2.Controls.Add(this.axWebBrowser);
			this.panel2.Controls.Add(this.designMenu);
			this.panelBrowserAndScript = new Panel();
			this.panelBrowserAndScript.Location = new Point(0, 0);
			this.panelBrowserAndScript.Size = new Size(780, 420);
			this.panelBrowserAndScript.Controls.Add(this.panel2);
			this.panelBrowserAndScript.Controls.Add(this.splitter);
			this.panelBrowserAndScript.Controls.Add(this.treeView);
			this.panelBrowserAndScript.SizeChanged += new EventHandler(this.panel_SizeChanged);
			this.tabPage1 = new TabPage("Browser");
			this.tabPage1.Controls.Add(this.panelBrowserAndScript);

			// Fields tab: the fields list and the filter grid
			this.label1 = new Label();
			this.label1.Text = "Fields";
			this.label1.Dock = DockStyle.Top;
			this.label1.Height = 18;
			this.panelFields = new FieldsListView();
			this.panelFields.Dock = DockStyle.Fill;
			this.panelFields.LabelEdit = true;
			this.panel1 = new Panel();
			this.panel1.Dock = DockStyle.Top;
			this.panel1.Height = 200;
			this.panel1.Controls.Add(this.panelFields);
			this.panel1.Controls.Add(this.label1);
			this.splitter1 = new Splitter();
			this.splitter1.Dock = DockStyle.Top;
			this.label2 = new Label();
			this.label2.Text = "Filter";
			this.label2.AutoSize = true;
			this.label2.Location = new Point(4, 4);
			this.radioButton1 = new RadioButton();
			this.radioButton1.Text = "AND";
			this.radioButton1.Bounds = new Rectangle(60, 0, 60, 22);
			this.radioButton1.CheckedChanged += new EventHandler(this.radioButton_CheckedChanged);
			this.radioButton2 = new RadioButton();
			this.radioButton2.Text = "OR";
			this.radioButton2.Bounds = new Rectangle(120, 0, 60, 22);
			this.radioButton2.Checked = true;
			this.panel3 = new Panel();
			this.panel3.Dock = DockStyle.Top;
			this.panel3.Height = 24;
			this.panel3.Controls.AddRange(new Control[] { label2, radioButton1, radioButton2 });
			this.filterGrid = new FilterGrid();
			this.filterGrid.Dock = DockStyle.Fill;
			this.tabPage2 = new TabPage("Fields and Filter");
			this.tabPage2.Controls.Add(this.filterGrid);
			this.tabPage2.Controls.Add(this.panel3);
			this.tabPage2.Controls.Add(this.splitter1);
			this.tabPage2.Controls.Add(this.panel1);

			this.tabControl = new TabControl();
			this.tabControl.Location = new Point(0, 60);
			this.tabControl.Size = new Size(792, 460);
			this.tabControl.TabPages.AddRange(new TabPage[] { tabPage1, tabPage2 });
			this.tabControl.SelectedIndexChanged += new EventHandler(this.tabControl_SelectedIndexChanged);

			// Designer
			this.ClientSize = new Size(800, 560);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.panelAddress);
			this.Controls.Add(this.panelToolBar);
			this.Menu = this.mainMenu;
			this.Text = "GalroNex Designer";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Designer_Closing);
		}
	}
}
