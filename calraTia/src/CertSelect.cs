/*
 * Shows a modal list of the current user's personal-store certificates whose validity period
 * covers the present moment, and hands back the thumbprint of the one picked. select sets the
 * title and the remember checkbox, refills the list through _FillList, shows the dialog and, once
 * it closes, reads the selected row's Tag. Closing with OK (button, Enter or double-click) while a
 * row is selected writes certHash, and also remember when it was offered; any other outcome leaves
 * both ref arguments as they were.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;

namespace calraTia
{
	/// <summary>
	/// Okno pro vyber certifikatu z uloziste CurrentUser\My.
	/// </summary>
	internal class CertSelect : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView CertList;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.CheckBox rememberChk;
		private System.Windows.Forms.Button OKBtn;
		private System.Windows.Forms.Button StornoBtn;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		//
		// public interface
		//

		public CertSelect()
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
		/// Zobrazi vyber certifikatu bez vlastnika.
		/// </summary>
		public void select(ref string certHash, string caption, bool offerRemember, ref string remember)
		{
			// A null owner is passed on, so ShowDialog chooses the owner exactly as it does when
			// called without one.
			select(ref certHash, caption, offerRemember, ref remember, null);
		}

		/// <summary>
		/// Zobrazi vyber platnych certifikatu. Po OK je certHash otisk vybraneho certifikatu,
		/// po Storno zustava beze zmeny.
		/// </summary>
		/// <param name="certHash">otisk vybraneho certifikatu</param>
		/// <param name="caption">titulek okna (null = vychozi)</param>
		/// <param name="offerRemember">zda nabidnout "Zapamatovat certifikát"</param>
		/// <param name="remember">"true"/"false" podle volby, jen s offerRemember</param>
		/// <param name="owner"></param>
		public void select(ref string certHash, string caption, bool offerRemember, ref string remember, IWin32Window owner)
		{
			if (caption != null) this.Text = caption;
			this.rememberChk.Visible = offerRemember;
			// The box starts checked only for the text "true" in any letter case, e.g. "True";
			// null, "false" or any other text leaves it unchecked.
			this.rememberChk.Checked = remember != null && remember.ToLower() == "true";

			_FillList();
			this.ShowDialog(owner);

			// OK with no row selected, as with an empty list, is treated like Storno and changes
			// nothing.
			if (this.DialogResult == DialogResult.OK && this.CertList.SelectedItems.Count > 0)
			{
				certHash = (string)this.CertList.SelectedItems[0].Tag;
				// remember is written only when the checkbox was offered, so callers passing
				// offerRemember false get their value back untouched.
				if (offerRemember) remember = this.rememberChk.Checked ? "true" : "false";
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
			this.CertList = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.rememberChk = new System.Windows.Forms.CheckBox();
			this.OKBtn = new System.Windows.Forms.Button();
			this.StornoBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// CertList
			// 
			this.CertList.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.CertList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader1,
																						this.columnHeader2,
																						this.columnHeader3,
																						this.columnHeader4});
			this.CertList.FullRowSelect = true;
			this.CertList.HideSelection = false;
			this.CertList.Location = new System.Drawing.Point(8, 8);
			this.CertList.MultiSelect = false;
			this.CertList.Name = "CertList";
			this.CertList.Size = new System.Drawing.Size(558, 279);
			this.CertList.TabIndex = 0;
			this.CertList.UseCompatibleStateImageBehavior = false;
			this.CertList.View = System.Windows.Forms.View.Details;
			this.CertList.DoubleClick += new System.EventHandler(this.CertList_DoubleClick);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Vydáno pro";
			this.columnHeader1.Width = 170;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Vydavatel";
			this.columnHeader2.Width = 170;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Platnost do";
			this.columnHeader3.Width = 80;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Sériové číslo";
			this.columnHeader4.Width = 130;
			// 
			// rememberChk
			// 
			this.rememberChk.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.rememberChk.Location = new System.Drawing.Point(8, 297);
			this.rememberChk.Name = "rememberChk";
			this.rememberChk.Size = new System.Drawing.Size(240, 20);
			this.rememberChk.TabIndex = 1;
			this.rememberChk.Text = "Zapamatovat certifikát";
			// 
			// OKBtn
			// 
			this.OKBtn.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBtn.Location = new System.Drawing.Point(410, 295);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.Size = new System.Drawing.Size(75, 23);
			this.OKBtn.TabIndex = 2;
			this.OKBtn.Text = "OK";
			// 
			// StornoBtn
			// 
			this.StornoBtn.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.StornoBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.StornoBtn.Location = new System.Drawing.Point(491, 295);
			this.StornoBtn.Name = "StornoBtn";
			this.StornoBtn.Size = new System.Drawing.Size(75, 23);
			this.StornoBtn.TabIndex = 3;
			this.StornoBtn.Text = "Storno";
			// 
			// CertSelect
			// 
			this.AcceptButton = this.OKBtn;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.StornoBtn;
			this.ClientSize = new System.Drawing.Size(574, 328);
			this.Controls.Add(this.StornoBtn);
			this.Controls.Add(this.OKBtn);
			this.Controls.Add(this.rememberChk);
			this.Controls.Add(this.CertList);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(450, 200);
			this.Name = "CertSelect";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Vyberte prosím certifikát";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Naplni seznam platnymi certifikaty uloziste CurrentUser\My; otisk je v Tag.
		/// </summary>
		private void _FillList()
		{
			X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadOnly);
			// validOnly is false, so only the NotBefore/NotAfter window against local time filters
			// the certificates, with no chain check.
			X509Certificate2Collection collection = store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
			store.Close();

			// Clearing first keeps rows from piling up if the list is filled again on the same
			// form.
			this.CertList.Items.Clear();
			ListViewItem lvi;
			foreach (X509Certificate2 cert in collection)
			{
				lvi = this.CertList.Items.Add(cert.GetNameInfo(X509NameType.SimpleName, false));
				// The true argument asks for the issuer's name instead of the subject's, matching
				// the column order set in InitializeComponent.
				lvi.SubItems.Add(cert.GetNameInfo(X509NameType.SimpleName, true));
				lvi.SubItems.Add(cert.NotAfter.ToShortDateString());
				lvi.SubItems.Add(cert.SerialNumber);
				lvi.Tag = cert.GetCertHashString();
			}
		}

		//
		// handlers
		//

		/// <summary>
		/// dvojklik na certifikat = OK
		/// </summary>
		private void CertList_DoubleClick(object sender, System.EventArgs e)
		{
			// Gives the same result as the OK button; select still requires a selected row, so a
			// double-click with nothing selected closes without a choice.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
