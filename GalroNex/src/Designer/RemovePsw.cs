/*
 * A confirmation dialog for resetting the password. Its Reset button returns OK and, before the
 * dialog closes, either deletes or unprotects the script files through Crypto and then clears the
 * stored password state. The isLock flag, set only by the bool constructor, decides which Crypto
 * call runs.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using GalroNex.Common;

namespace GalroNex.Designer
{
	#region class RemovePsw
	/// <summary>
	/// Password reset dialog.
	/// </summary>
	public class RemovePsw : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonRemove;
		/// <summary>
		/// Defaults to false, so a dialog made with the parameterless constructor makes Reset call
		/// RemoveAllFiles.
		/// </summary>
		private bool isLock = false;

		/// <summary>
		/// With inside set, the warning speaks of removing protection, and Reset calls FlipAllFiles
		/// instead of RemoveAllFiles; without it the warning that all scripts are deleted stays.
		/// </summary>
		public RemovePsw(bool inside):this()
		{
			isLock=inside;
			// this() has already run InitializeComponent, so label1 exists when its text is
			// replaced here.
			if(inside)
				label1.Text = "Resetting your password will remove password protection. Do you want to proceed?";
		}

		#region Constructor / Destructor
		private System.ComponentModel.Container components = null;

		public RemovePsw()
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
			base.Dispose(disposing);
		}
		#endregion

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RemovePsw));

			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonRemove = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();

			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonCancel.Location = new System.Drawing.Point(192, 72);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "Cancel";
			// 
			// buttonRemove
			// 
			this.buttonRemove.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonRemove.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonRemove.Location = new System.Drawing.Point(88, 72);
			this.buttonRemove.Name = "buttonRemove";
			this.buttonRemove.TabIndex = 0;
			this.buttonRemove.Text = "Reset";
			this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.Red;
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(312, 40);
			this.label1.TabIndex = 4;
			this.label1.Text = "Resetting your password will delete all your scripts. Are you sure you want to reset the password?";
			// 
			// RemovePsw
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(336, 111);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.label1,
																		  this.buttonRemove,
																		  this.buttonCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RemovePsw";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Reset Password";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Runs before the dialog closes with OK. In both branches the stored password is cleared
		/// and UserLocked is reset.
		/// </summary>
		private void buttonRemove_Click(object sender, System.EventArgs e)
		{
			if(isLock)
				Crypto.FlipAllFiles();
			else
				Crypto.RemoveAllFiles();

			// These lines run after the file step, so if Crypto throws, the password stays set.
			Password.password=null;
			Password.UserLocked = false;
		}
	}
	#endregion
}
