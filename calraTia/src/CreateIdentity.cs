/*
 * Dialog for entering a new identity of a system or changing a loaded one. AddIdentity shows empty
 * fields and, only after OK, builds a VokoRegistryIdentity from the system id and typed identifier
 * and fills it through _Save; Storno returns null. EditIdentity builds the identity first, copies
 * its values into the controls with the identifier locked, and calls _Save only on OK. The
 * certificate is held in _CertHash and _CertStore, set from the identity or from a CertSelect
 * pick, and _ShowCert renders it. Box_TextChanged keeps OK disabled until both identifier and type
 * are non-blank.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace calraTia
{
	/// <summary>
	/// Okno pro zadani nove identity nebo upravu ulozene identity daneho systemu.
	/// </summary>
	internal class CreateIdentity : System.Windows.Forms.Form
	{
		/// <summary>
		/// Thumbprint of the chosen certificate; null until loaded in EditIdentity or picked
		/// through certBtn, and copied as is into the identity by _Save.
		/// </summary>
		private string _CertHash;
		/// <summary>
		/// Store name saved alongside _CertHash; taken from the identity when editing and set to
		/// the CertSelect store after a pick.
		/// </summary>
		private string _CertStore;
		private System.Windows.Forms.Label identValueLbl;
		private System.Windows.Forms.TextBox identValueBox;
		private System.Windows.Forms.Label identTypeLbl;
		private System.Windows.Forms.ComboBox identTypeBox;
		private System.Windows.Forms.Label addressADLbl;
		private System.Windows.Forms.TextBox addressADBox;
		private System.Windows.Forms.Label certLbl;
		private System.Windows.Forms.TextBox certBox;
		private System.Windows.Forms.Button certBtn;
		private System.Windows.Forms.Button OKBtn;
		private System.Windows.Forms.Button StornoBtn;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		//
		// public interface
		//

		public CreateIdentity()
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
		/// Zobrazi okno pro zadani nove identity systemu systemId.
		/// </summary>
		/// <returns>ulozena identita, po Storno null</returns>
		public VokoRegistryIdentity AddIdentity(string systemId, IWin32Window owner)
		{
			this.Text = "Nová identita pro SystemID " + systemId;
			this.ShowDialog(owner);

			if (this.DialogResult == DialogResult.OK)
			{
				// The identity object is created only after OK, so Storno returns null without
				// building one.
				VokoRegistryIdentity ident = new VokoRegistryIdentity(systemId, this.identValueBox.Text);
				_Save(ident);
				return ident;
			}
			return null;
		}

		/// <summary>
		/// Zobrazi okno s ulozenou identitou identValue systemu systemId a po OK ji ulozi.
		/// </summary>
		public void EditIdentity(string systemId, string identValue, IWin32Window owner)
		{
			VokoRegistryIdentity ident = new VokoRegistryIdentity(systemId, identValue);
			this.Text = "Úprava identity pro SystemID " + systemId;
			// The identifier names the registry key, so it is not changed here.
			this.identValueBox.Text = identValue;
			this.identValueBox.ReadOnly = true;
			// These assignments raise Box_TextChanged, so OK starts enabled only if both the
			// identifier and the loaded IdentType are non-blank; an empty loaded type keeps OK
			// disabled until the user enters one.
			this.identTypeBox.Text = ident.IdentType;
			this.addressADBox.Text = ident.AddressAD;
			_CertHash = ident.CertHash;
			_CertStore = ident.CertStore;
			_ShowCert();

			this.ShowDialog(owner);

			// On Storno the identity's properties stay as they were loaded.
			if (this.DialogResult == DialogResult.OK)
				_Save(ident);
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
			this.identValueLbl = new System.Windows.Forms.Label();
			this.identValueBox = new System.Windows.Forms.TextBox();
			this.identTypeLbl = new System.Windows.Forms.Label();
			this.identTypeBox = new System.Windows.Forms.ComboBox();
			this.addressADLbl = new System.Windows.Forms.Label();
			this.addressADBox = new System.Windows.Forms.TextBox();
			this.certLbl = new System.Windows.Forms.Label();
			this.certBox = new System.Windows.Forms.TextBox();
			this.certBtn = new System.Windows.Forms.Button();
			this.OKBtn = new System.Windows.Forms.Button();
			this.StornoBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// identValueLbl
			// 
			this.identValueLbl.Location = new System.Drawing.Point(8, 12);
			this.identValueLbl.Name = "identValueLbl";
			this.identValueLbl.Size = new System.Drawing.Size(130, 20);
			this.identValueLbl.TabIndex = 0;
			this.identValueLbl.Text = "Identifikátor uživatele:";
			// 
			// identValueBox
			// 
			this.identValueBox.Location = new System.Drawing.Point(144, 10);
			this.identValueBox.Name = "identValueBox";
			this.identValueBox.Size = new System.Drawing.Size(280, 20);
			this.identValueBox.TabIndex = 1;
			this.identValueBox.TextChanged += new System.EventHandler(this.Box_TextChanged);
			// 
			// identTypeLbl
			// 
			this.identTypeLbl.Location = new System.Drawing.Point(8, 40);
			this.identTypeLbl.Name = "identTypeLbl";
			this.identTypeLbl.Size = new System.Drawing.Size(130, 20);
			this.identTypeLbl.TabIndex = 2;
			this.identTypeLbl.Text = "Typ identity:";
			// 
			// identTypeBox
			// 
			this.identTypeBox.Items.AddRange(new object[] {
															  "userID",
															  "ldapCN"});
			this.identTypeBox.Location = new System.Drawing.Point(144, 38);
			this.identTypeBox.Name = "identTypeBox";
			this.identTypeBox.Size = new System.Drawing.Size(130, 21);
			this.identTypeBox.TabIndex = 3;
			this.identTypeBox.Text = "userID";
			this.identTypeBox.TextChanged += new System.EventHandler(this.Box_TextChanged);
			// 
			// addressADLbl
			// 
			this.addressADLbl.Location = new System.Drawing.Point(8, 68);
			this.addressADLbl.Name = "addressADLbl";
			this.addressADLbl.Size = new System.Drawing.Size(130, 20);
			this.addressADLbl.TabIndex = 4;
			this.addressADLbl.Text = "AddressAD:";
			// 
			// addressADBox
			// 
			this.addressADBox.Location = new System.Drawing.Point(144, 66);
			this.addressADBox.Name = "addressADBox";
			this.addressADBox.Size = new System.Drawing.Size(280, 20);
			this.addressADBox.TabIndex = 5;
			// 
			// certLbl
			// 
			this.certLbl.Location = new System.Drawing.Point(8, 96);
			this.certLbl.Name = "certLbl";
			this.certLbl.Size = new System.Drawing.Size(130, 20);
			this.certLbl.TabIndex = 6;
			this.certLbl.Text = "Certifikát:";
			// 
			// certBox
			// 
			this.certBox.Location = new System.Drawing.Point(144, 94);
			this.certBox.Name = "certBox";
			this.certBox.ReadOnly = true;
			this.certBox.Size = new System.Drawing.Size(280, 20);
			this.certBox.TabIndex = 7;
			this.certBox.Text = "-- nezadán --";
			// 
			// certBtn
			// 
			this.certBtn.Location = new System.Drawing.Point(430, 93);
			this.certBtn.Name = "certBtn";
			this.certBtn.Size = new System.Drawing.Size(60, 23);
			this.certBtn.TabIndex = 8;
			this.certBtn.Text = "Vybrat...";
			this.certBtn.Click += new System.EventHandler(this.certBtn_Click);
			// 
			// OKBtn
			// 
			this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBtn.Enabled = false;
			this.OKBtn.Location = new System.Drawing.Point(334, 130);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.Size = new System.Drawing.Size(75, 23);
			this.OKBtn.TabIndex = 9;
			this.OKBtn.Text = "OK";
			// 
			// StornoBtn
			// 
			this.StornoBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.StornoBtn.Location = new System.Drawing.Point(415, 130);
			this.StornoBtn.Name = "StornoBtn";
			this.StornoBtn.Size = new System.Drawing.Size(75, 23);
			this.StornoBtn.TabIndex = 10;
			this.StornoBtn.Text = "Storno";
			// 
			// CreateIdentity
			// 
			this.AcceptButton = this.OKBtn;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.StornoBtn;
			this.ClientSize = new System.Drawing.Size(498, 163);
			this.Controls.Add(this.StornoBtn);
			this.Controls.Add(this.OKBtn);
			this.Controls.Add(this.certBtn);
			this.Controls.Add(this.certBox);
			this.Controls.Add(this.certLbl);
			this.Controls.Add(this.addressADBox);
			this.Controls.Add(this.addressADLbl);
			this.Controls.Add(this.identTypeBox);
			this.Controls.Add(this.identTypeLbl);
			this.Controls.Add(this.identValueBox);
			this.Controls.Add(this.identValueLbl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CreateIdentity";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Nová identita";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		//
		// privates
		//

		/// <summary>
		/// Ulozi zadane hodnoty do identity.
		/// </summary>
		private void _Save(VokoRegistryIdentity ident)
		{
			// In edit mode the box is read-only, so this writes back the identifier the identity
			// was built with.
			ident.IdentValue = this.identValueBox.Text;
			ident.IdentType = this.identTypeBox.Text;
			ident.AddressAD = this.addressADBox.Text;
			ident.CertHash = _CertHash;
			ident.CertStore = _CertStore;
		}

		/// <summary>
		/// Zobrazi popis zvoleneho certifikatu.
		/// </summary>
		private void _ShowCert()
		{
			// A null or empty hash shows the same placeholder the designer sets.
			if (String.IsNullOrEmpty(_CertHash))
			{
				this.certBox.Text = "-- nezadán --";
				return;
			}
			try
			{
				// Any exception from the lookup, whatever its cause, ends up as the not-found text
				// with the hash appended.
				this.certBox.Text = VokoCertificate.GetCertInfo(_CertHash, false);
			}
			catch
			{
				this.certBox.Text = "Certifikát nenalezen: " + _CertHash;
			}
		}

		//
		// handlers
		//

		/// <summary>
		/// OK jen s vyplnenym identifikatorem a typem identity
		/// </summary>
		private void Box_TextChanged(object sender, System.EventArgs e)
		{
			// Both values are trimmed, so an identifier of only spaces keeps OK disabled; with the
			// default type "userID", typing a single letter enables it.
			this.OKBtn.Enabled = this.identValueBox.Text.Trim().Length > 0 && this.identTypeBox.Text.Trim().Length > 0;
		}

		/// <summary>
		/// vyber certifikatu identity
		/// </summary>
		private void certBtn_Click(object sender, System.EventArgs e)
		{
			string certHash = null;
			string remember = null;
			CertSelect cs = new CertSelect();
			cs.select(ref certHash, "Vyberte prosím certifikát identity", false, ref remember, this);
			// CertSelect leaves certHash null on Storno or when no row was selected, so the
			// earlier certificate and store stay in place.
			if (certHash != null)
			{
				_CertHash = certHash;
				// CertSelect lists the store CurrentUser\My.
				_CertStore = "CurrentUser\\My";
				_ShowCert();
			}
		}
	}
}
