/*
 * Collects a new password twice in masked boxes and enables Set only when the two entries match.
 * Clicking Set stores the first box's text in Password.password, calls Crypto.FlipAllFiles, then
 * sets Password.pswIsSet. Cancel, also reached with Escape because it is the form's CancelButton,
 * closes the dialog without touching either value.
 */
using System;
using GalroNex.Common;

namespace GalroNex.Designer
{
	/// <summary>
	/// Summary description for AssignPsw.
	/// </summary>
	public class AssignPsw : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// Its text is the value that gets stored, and textBoxPsw2 is used only for the comparison.
		/// </summary>
		private System.Windows.Forms.TextBox textBoxPsw;
		private System.Windows.Forms.TextBox textBoxPsw2;
		/// <summary>
		/// Starts disabled, and when clicked it closes the form with the OK result.
		/// </summary>
		private System.Windows.Forms.Button buttonAssign;
		private System.Windows.Forms.Button buttonCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Only the designer layout is built here, so Set stays disabled until the TextChanged
		/// handlers enable it.
		/// </summary>
		public AssignPsw()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AssignPsw));
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonAssign = new System.Windows.Forms.Button();
			this.textBoxPsw = new System.Windows.Forms.TextBox();
			this.textBoxPsw2 = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonCancel.Location = new System.Drawing.Point(240, 160);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			// 
			// buttonAssign
			// 
			this.buttonAssign.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonAssign.Enabled = false;
			this.buttonAssign.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonAssign.Location = new System.Drawing.Point(152, 160);
			this.buttonAssign.Name = "buttonAssign";
			this.buttonAssign.TabIndex = 2;
			this.buttonAssign.Text = "Set";
			this.buttonAssign.Click += new System.EventHandler(this.buttonAssign_Click);
			// 
			// textBoxPsw
			// 
			this.textBoxPsw.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textBoxPsw.Location = new System.Drawing.Point(168, 80);
			this.textBoxPsw.Name = "textBoxPsw";
			this.textBoxPsw.PasswordChar = '*';
			this.textBoxPsw.Size = new System.Drawing.Size(144, 20);
			this.textBoxPsw.TabIndex = 0;
			this.textBoxPsw.Text = "";
			this.textBoxPsw.TextChanged += new System.EventHandler(this.textBoxPsw_TextChanged);
			// 
			// textBoxPsw2
			// 
			this.textBoxPsw2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textBoxPsw2.Location = new System.Drawing.Point(168, 120);
			this.textBoxPsw2.Name = "textBoxPsw2";
			this.textBoxPsw2.PasswordChar = '*';
			this.textBoxPsw2.Size = new System.Drawing.Size(144, 20);
			this.textBoxPsw2.TabIndex = 1;
			this.textBoxPsw2.Text = "";
			this.textBoxPsw2.TextChanged += new System.EventHandler(this.textBoxPsw2_TextChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(312, 40);
			this.label1.TabIndex = 4;
			this.label1.Text = "Access to GalroNex Designer will be password protected and all scripts on the hard" +
				" drive will be encrypted.";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 120);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(136, 23);
			this.label2.TabIndex = 5;
			this.label2.Text = "Re-enter password";
			this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 80);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(136, 23);
			this.label3.TabIndex = 6;
			this.label3.Text = "Password";
			this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// AssignPsw
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(336, 197);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBoxPsw2);
			this.Controls.Add(this.textBoxPsw);
			this.Controls.Add(this.buttonAssign);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AssignPsw";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Set Password";
			this.ResumeLayout(false);

		}
		#endregion

		private void textBoxPsw_TextChanged(object sender, System.EventArgs e)
		{
			// Set is enabled only when both boxes are non-empty and equal under a case-sensitive
			// comparison. Both handlers apply the same rule, because a change in either box can
			// change the result.
			this.buttonAssign.Enabled = this.textBoxPsw.Text.Length > 0 && this.textBoxPsw2.Text.Length >0 
				&& this.textBoxPsw.Text == this.textBoxPsw2.Text;
		
		}

		/// <summary>
		/// Repeats the check in textBoxPsw_TextChanged, so typing the confirmation second still
		/// enables Set once the two entries match.
		/// </summary>
		private void textBoxPsw2_TextChanged(object sender, System.EventArgs e)
		{
			this.buttonAssign.Enabled = this.textBoxPsw.Text.Length > 0 && this.textBoxPsw2.Text.Length >0 
				&& this.textBoxPsw.Text == this.textBoxPsw2.Text;		}

		private void buttonAssign_Click(object sender, System.EventArgs e)
		{                      
            // The password is assigned before FlipAllFiles, and pswIsSet only after it returns, so
            // an exception there leaves the flag unset. The form then closes with OK through the
            // button's DialogResult.
            Password.password = this.textBoxPsw.Text; //Encrypt everything, switch the status
			Crypto.FlipAllFiles();
			Password.pswIsSet = true;
		}
	}
}
