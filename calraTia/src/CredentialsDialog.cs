using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace calraTia
{
	/// <summary>
	/// Okno pro zadani jmena a hesla (autentizace na serveru nebo na proxy).
	/// </summary>
	internal class CredentialsDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label messageLbl;
		private System.Windows.Forms.Label loginLbl;
		private System.Windows.Forms.Label passwordLbl;
		private System.Windows.Forms.TextBox loginBox;
		private System.Windows.Forms.TextBox passwordBox;
		private System.Windows.Forms.Button OKBtn;
		private System.Windows.Forms.Button StornoBtn;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		//
		// public interface
		//

		public CredentialsDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Icon
			if (Environment.Is64BitProcess) {
				this.Icon = Icon64.icon64;
			}
		}

		/// <summary>
		/// Zobrazi dotaz na jmeno a heslo. Po OK jsou vyplnena obe, po Storno je login null.
		/// </summary>
		public void credo(ref string login, ref string password, IWin32Window owner)
		{
			credo(ref login, ref password, null, owner);
		}

		/// <summary>
		/// Zobrazi dotaz na jmeno a heslo se zpravou message.
		/// </summary>
		public void credo(ref string login, ref string password, string message, IWin32Window owner)
		{
			if (message != null) this.messageLbl.Text = message;
			this.loginBox.Text = login;
			this.passwordBox.Text = password;

			this.ShowDialog(owner);

			if (this.DialogResult == DialogResult.OK)
			{
				login = this.loginBox.Text;
				password = this.passwordBox.Text;
			}
			else
			{
				// Sender takes a null login as the user's cancel.
				this.DialogResult = DialogResult.Cancel;
				login = null;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
			this.messageLbl = new System.Windows.Forms.Label();
			this.loginLbl = new System.Windows.Forms.Label();
			this.passwordLbl = new System.Windows.Forms.Label();
			this.loginBox = new System.Windows.Forms.TextBox();
			this.passwordBox = new System.Windows.Forms.TextBox();
			this.OKBtn = new System.Windows.Forms.Button();
			this.StornoBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// messageLbl
			// 
			this.messageLbl.Location = new System.Drawing.Point(8, 8);
			this.messageLbl.Name = "messageLbl";
			this.messageLbl.Size = new System.Drawing.Size(304, 32);
			this.messageLbl.TabIndex = 0;
			this.messageLbl.Text = "Zadejte prosím jméno a heslo pro připojení k serveru.";
			// 
			// loginLbl
			// 
			this.loginLbl.Location = new System.Drawing.Point(8, 48);
			this.loginLbl.Name = "loginLbl";
			this.loginLbl.Size = new System.Drawing.Size(64, 20);
			this.loginLbl.TabIndex = 1;
			this.loginLbl.Text = "Jméno:";
			// 
			// loginBox
			// 
			this.loginBox.Location = new System.Drawing.Point(80, 46);
			this.loginBox.Name = "loginBox";
			this.loginBox.Size = new System.Drawing.Size(232, 20);
			this.loginBox.TabIndex = 2;
			// 
			// passwordLbl
			// 
			this.passwordLbl.Location = new System.Drawing.Point(8, 76);
			this.passwordLbl.Name = "passwordLbl";
			this.passwordLbl.Size = new System.Drawing.Size(64, 20);
			this.passwordLbl.TabIndex = 3;
			this.passwordLbl.Text = "Heslo:";
			// 
			// passwordBox
			// 
			this.passwordBox.Location = new System.Drawing.Point(80, 74);
			this.passwordBox.Name = "passwordBox";
			this.passwordBox.PasswordChar = '*';
			this.passwordBox.Size = new System.Drawing.Size(232, 20);
			this.passwordBox.TabIndex = 4;
			// 
			// OKBtn
			// 
			this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBtn.Location = new System.Drawing.Point(156, 108);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.Size = new System.Drawing.Size(75, 23);
			this.OKBtn.TabIndex = 5;
			this.OKBtn.Text = "OK";
			// 
			// StornoBtn
			// 
			this.StornoBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.StornoBtn.Location = new System.Drawing.Point(237, 108);
			this.StornoBtn.Name = "StornoBtn";
			this.StornoBtn.Size = new System.Drawing.Size(75, 23);
			this.StornoBtn.TabIndex = 6;
			this.StornoBtn.Text = "Storno";
			// 
			// CredentialsDialog
			// 
			this.AcceptButton = this.OKBtn;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.StornoBtn;
			this.ClientSize = new System.Drawing.Size(320, 141);
			this.Controls.Add(this.StornoBtn);
			this.Controls.Add(this.OKBtn);
			this.Controls.Add(this.passwordBox);
			this.Controls.Add(this.passwordLbl);
			this.Controls.Add(this.loginBox);
			this.Controls.Add(this.loginLbl);
			this.Controls.Add(this.messageLbl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CredentialsDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Přihlášení";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
