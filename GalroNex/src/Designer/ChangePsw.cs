/*
 * Dialog that re-encrypts every script under a new password. OK checks the old password with
 * Password.Check and requires a non-empty new password typed the same twice. It then runs
 * Crypto.FlipAllFiles twice, changing the Password state before each pass.
 */
using System;
using System.Windows.Forms;
using GalroNex.Common;

namespace GalroNex.Designer
{
	/// <summary>
	/// Changes the password: the old one must check and the new one be typed twice alike. The
	/// scripts end encrypted with the new password.
	/// </summary>
	public class ChangePsw : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox textBoxOld;
		private System.Windows.Forms.TextBox textBoxPsw;
		private System.Windows.Forms.TextBox textBoxPsw2;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.ComponentModel.Container components = null;

		public ChangePsw()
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
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.textBoxOld = new System.Windows.Forms.TextBox();
			this.textBoxPsw = new System.Windows.Forms.TextBox();
			this.textBoxPsw2 = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(136, 23);
			this.label1.TabIndex = 5;
			this.label1.Text = "Old password";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(136, 23);
			this.label2.TabIndex = 6;
			this.label2.Text = "New password";
			this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 96);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(136, 23);
			this.label3.TabIndex = 7;
			this.label3.Text = "Re-enter new password";
			this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// textBoxOld
			// 
			this.textBoxOld.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textBoxOld.Location = new System.Drawing.Point(168, 16);
			this.textBoxOld.Name = "textBoxOld";
			this.textBoxOld.PasswordChar = '*';
			this.textBoxOld.Size = new System.Drawing.Size(144, 20);
			this.textBoxOld.TabIndex = 0;
			this.textBoxOld.Text = "";
			// 
			// textBoxPsw
			// 
			this.textBoxPsw.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textBoxPsw.Location = new System.Drawing.Point(168, 56);
			this.textBoxPsw.Name = "textBoxPsw";
			this.textBoxPsw.PasswordChar = '*';
			this.textBoxPsw.Size = new System.Drawing.Size(144, 20);
			this.textBoxPsw.TabIndex = 1;
			this.textBoxPsw.Text = "";
			// 
			// textBoxPsw2
			// 
			this.textBoxPsw2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textBoxPsw2.Location = new System.Drawing.Point(168, 96);
			this.textBoxPsw2.Name = "textBoxPsw2";
			this.textBoxPsw2.PasswordChar = '*';
			this.textBoxPsw2.Size = new System.Drawing.Size(144, 20);
			this.textBoxPsw2.TabIndex = 2;
			this.textBoxPsw2.Text = "";
			// 
			// buttonOK
			// 
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonOK.Location = new System.Drawing.Point(152, 136);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonCancel.Location = new System.Drawing.Point(240, 136);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "Cancel";
			// 
			// ChangePsw
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(336, 173);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.textBoxOld);
			this.Controls.Add(this.textBoxPsw);
			this.Controls.Add(this.textBoxPsw2);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChangePsw";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Change Password";
			this.ResumeLayout(false);
		}
		#endregion

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			if(!Password.Check(this.textBoxOld.Text))
			{
				MessageBox.Show("The old password is wrong.", "Change Password", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// An empty new password is refused with the same message as a mismatch.
			if(this.textBoxPsw.Text.Length == 0 || this.textBoxPsw.Text != this.textBoxPsw2.Text)
			{
				MessageBox.Show("The new passwords do not match.", "Change Password", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// Decrypt with the old password, then encrypt with the new one and store its check
			// value.
			Password.password = this.textBoxOld.Text;
			Crypto.FlipAllFiles();
			// pswIsSet is off between the two passes and back on only after the second, so each
			// FlipAllFiles call sees a different password and flag.
			Password.pswIsSet = false;
			Password.password = this.textBoxPsw.Text;
			Crypto.FlipAllFiles();
			Password.pswIsSet = true;
			// buttonOK has no DialogResult of its own, so the failure paths above return and keep
			// the dialog open.
			this.DialogResult = DialogResult.OK;
		}
	}
}
