using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace calraTia
{
	/// <summary>
	/// Okno pro zadani hesla LDAP (podpis SHA512HASH).
	/// </summary>
	internal class GetPassword : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label statusLbl;
		private System.Windows.Forms.Label passwordLbl;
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

		public GetPassword()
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
		/// Zobrazi dotaz na heslo LDAP.
		/// </summary>
		/// <param name="status">zprava zobrazena nad heslem (null = vychozi text)</param>
		/// <param name="password">zadane heslo</param>
		/// <param name="owner"></param>
		/// <returns>0 po OK, 1 po Storno</returns>
		public int GetPasswordLDAP(string status, ref string password, IWin32Window owner)
		{
			if (status != null) this.statusLbl.Text = status;

			this.ShowDialog(owner);

			if (this.DialogResult == DialogResult.OK)
			{
				password = this.passwordBox.Text;
				return 0;
			}
			return 1;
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
			this.statusLbl = new System.Windows.Forms.Label();
			this.passwordLbl = new System.Windows.Forms.Label();
			this.passwordBox = new System.Windows.Forms.TextBox();
			this.OKBtn = new System.Windows.Forms.Button();
			this.StornoBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// statusLbl
			// 
			this.statusLbl.Location = new System.Drawing.Point(8, 8);
			this.statusLbl.Name = "statusLbl";
			this.statusLbl.Size = new System.Drawing.Size(304, 32);
			this.statusLbl.TabIndex = 0;
			this.statusLbl.Text = "Zadejte prosím své heslo pro podpis dokumentu.";
			// 
			// passwordLbl
			// 
			this.passwordLbl.Location = new System.Drawing.Point(8, 48);
			this.passwordLbl.Name = "passwordLbl";
			this.passwordLbl.Size = new System.Drawing.Size(64, 20);
			this.passwordLbl.TabIndex = 1;
			this.passwordLbl.Text = "Heslo:";
			// 
			// passwordBox
			// 
			this.passwordBox.Location = new System.Drawing.Point(80, 46);
			this.passwordBox.Name = "passwordBox";
			this.passwordBox.PasswordChar = '*';
			this.passwordBox.Size = new System.Drawing.Size(232, 20);
			this.passwordBox.TabIndex = 2;
			// 
			// OKBtn
			// 
			this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBtn.Location = new System.Drawing.Point(156, 80);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.Size = new System.Drawing.Size(75, 23);
			this.OKBtn.TabIndex = 3;
			this.OKBtn.Text = "OK";
			// 
			// StornoBtn
			// 
			this.StornoBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.StornoBtn.Location = new System.Drawing.Point(237, 80);
			this.StornoBtn.Name = "StornoBtn";
			this.StornoBtn.Size = new System.Drawing.Size(75, 23);
			this.StornoBtn.TabIndex = 4;
			this.StornoBtn.Text = "Storno";
			// 
			// GetPassword
			// 
			this.AcceptButton = this.OKBtn;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.StornoBtn;
			this.ClientSize = new System.Drawing.Size(320, 113);
			this.Controls.Add(this.StornoBtn);
			this.Controls.Add(this.OKBtn);
			this.Controls.Add(this.passwordBox);
			this.Controls.Add(this.passwordLbl);
			this.Controls.Add(this.statusLbl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GetPassword";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Zadání hesla";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
