/*
 * Login dialog shown at start. OK accepts only text that Password.Check passes, stores it in
 * Password.password and sets login_ok. Reset opens RemovePsw and lets the user in only if that
 * dialog returns OK. Cancel leaves login_ok false, and callers read it after ShowDialog.
 */
using System;
using System.Windows.Forms;
using GalroNex.Common;

namespace GalroNex.Designer
{
	/// <summary>
	/// Asks for the password at start. The right one sets login_ok and the session password;
	/// Reset deletes all scripts and the password (RemovePsw) and lets the user in.
	/// </summary>
	public class CheckPsw : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxPsw;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonReset;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// True only after a passing check or a confirmed reset; Cancel or closing the window
		/// leaves it false.
		/// </summary>
		public bool login_ok = false;

		public CheckPsw()
		{
			InitializeComponent();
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
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxPsw = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonReset = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(136, 23);
			this.label1.TabIndex = 4;
			this.label1.Text = "Password";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// textBoxPsw
			// 
			this.textBoxPsw.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textBoxPsw.Location = new System.Drawing.Point(168, 16);
			this.textBoxPsw.Name = "textBoxPsw";
			this.textBoxPsw.PasswordChar = '*';
			this.textBoxPsw.Size = new System.Drawing.Size(144, 20);
			this.textBoxPsw.TabIndex = 0;
			this.textBoxPsw.Text = "";
			// 
			// buttonOK
			// 
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonOK.Location = new System.Drawing.Point(64, 56);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonCancel.Location = new System.Drawing.Point(152, 56);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancel";
			// 
			// buttonReset
			// 
			this.buttonReset.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonReset.Location = new System.Drawing.Point(240, 56);
			this.buttonReset.Name = "buttonReset";
			this.buttonReset.TabIndex = 3;
			this.buttonReset.Text = "Reset...";
			this.buttonReset.Click += new System.EventHandler(this.buttonReset_Click);
			// 
			// CheckPsw
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(336, 93);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBoxPsw);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonReset);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CheckPsw";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "GalroNex Designer Login";
			this.ResumeLayout(false);
		}
		#endregion

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// A wrong password leaves the dialog open for another try.
			if(!Password.Check(this.textBoxPsw.Text))
			{
				MessageBox.Show("Wrong password.", "Login", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// The box is cleared and focused again so the next try starts empty.
				this.textBoxPsw.Text = "";
				this.textBoxPsw.Focus();
				return;
			}
			Password.password = this.textBoxPsw.Text; // the session key for Crypto
			login_ok = true;
			this.DialogResult = DialogResult.OK;
		}

		private void buttonReset_Click(object sender, System.EventArgs e)
		{
			// RemovePsw without "inside" deletes all scripts and clears the password.
			RemovePsw rp = new RemovePsw();
			if(rp.ShowDialog(this) == DialogResult.OK)
			{
				// Password.password is not set on this path; it keeps whatever value it had
				// before.
				login_ok = true;
				this.DialogResult = DialogResult.OK;
			}
		}
	}
}
