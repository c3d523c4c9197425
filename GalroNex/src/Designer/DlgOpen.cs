/*
 * Fills a sorted list with the names of the .map files found in the script folder, shown without
 * their extension. Pressing Open or Enter, or double-clicking the list, rebuilds the full path
 * from the chosen name and closes the dialog with OK. Cancel or Escape closes it with Cancel.
 * Callers read fileName or ScriptName once ShowDialog returns OK.
 */
using System;
using System.IO;
using System.Windows.Forms;
using GalroNex.Common;

namespace GalroNex.Designer
{
	/// <summary>
	/// Lists the scripts (*.map) in the script folder by name; OK or a double-click picks one.
	/// </summary>
	public class DlgOpen : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListBox listScripts;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The full path of the chosen script.
		/// </summary>
		public string fileName;

		/// <summary>
		/// The chosen script's file name, e.g. "news.map".
		/// </summary>
		public string ScriptName { get { return Path.GetFileName(fileName); } }

		public DlgOpen()
		{
			InitializeComponent();

			foreach(string file in Directory.GetFiles(Constants.SCRIPT_FOLDER, "*.map"))
				this.listScripts.Items.Add(Path.GetFileNameWithoutExtension(file));
			if(this.listScripts.Items.Count > 0)
				this.listScripts.SelectedIndex = 0;
			// With no scripts Open stays disabled; a double-click on the empty list still reaches
			// buttonOK_Click, whose null check returns without closing.
			this.buttonOK.Enabled = this.listScripts.Items.Count > 0;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.listScripts = new System.Windows.Forms.ListBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// listScripts
			// 
			this.listScripts.Location = new System.Drawing.Point(16, 16);
			this.listScripts.Name = "listScripts";
			this.listScripts.Size = new System.Drawing.Size(304, 199);
			this.listScripts.Sorted = true;
			this.listScripts.TabIndex = 0;
			this.listScripts.DoubleClick += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonOK
			// 
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonOK.Location = new System.Drawing.Point(152, 232);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "Open";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonCancel.Location = new System.Drawing.Point(240, 232);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancel";
			// 
			// DlgOpen
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(336, 269);
			this.Controls.Add(this.listScripts);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DlgOpen";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Open Script";
			this.ResumeLayout(false);
		}
		#endregion

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			if(this.listScripts.SelectedItem == null)
				return;
			// Adds back the folder and the extension that were stripped when listing, so fileName
			// names the listed file, e.g. "news" becomes SCRIPT_FOLDER\news.map.
			fileName = Constants.SCRIPT_FOLDER + "\\" + this.listScripts.SelectedItem + ".map";
			this.DialogResult = DialogResult.OK;
		}
	}
}
