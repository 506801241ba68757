/*
 * Modal dialog that lists the identities VokoRegistry holds for one system ID and lets the user
 * pick one, add or edit one through CreateIdentity, or delete one. SelectIdentity is the entry
 * point: it stores the system ID for the button handlers, fills the list and shows the dialog.
 * After OK, it returns the registry entry whose IdentValue equals the first column of the selected
 * row. EditIdentity shows the same dialog under a different title and discards the result. Each
 * add, edit or delete that goes through is followed by a fresh read of the list from the registry.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;

namespace calraTia
{
	/// <summary>
	/// Summary description for Identita.
	/// </summary>
	internal class Identita : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set by SelectIdentity before the dialog is shown; the add, edit and delete handlers pass
		/// it to the registry and to CreateIdentity.
		/// </summary>
		private string SystemId;
		private System.Windows.Forms.Button OKBtn;
		private System.Windows.Forms.Button StornoBtn;
		private System.Windows.Forms.ListView IdentittySel;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.Button addIdent;
		private System.Windows.Forms.Button editBtn;
		private System.Windows.Forms.Button deleteBtn;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		//
		// public interface
		//

		/// <summary>
		/// Konstruktor okna pro vyber identity.
		/// </summary>
		public Identita()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Icon
			if (Environment.Is64BitProcess) {
				// Runs after InitializeComponent, so in a 64-bit process this icon replaces the
				// one loaded from resources.
				this.Icon = Icon64.icon64;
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Identita));
			this.OKBtn = new System.Windows.Forms.Button();
			this.StornoBtn = new System.Windows.Forms.Button();
			this.IdentittySel = new System.Windows.Forms.ListView();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.addIdent = new System.Windows.Forms.Button();
			this.editBtn = new System.Windows.Forms.Button();
			this.deleteBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// OKBtn
			// 
			this.OKBtn.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.OKBtn.Location = new System.Drawing.Point(494, 327);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.Size = new System.Drawing.Size(75, 23);
			this.OKBtn.TabIndex = 1;
			this.OKBtn.Text = "OK";
			this.OKBtn.Click += new System.EventHandler(this.OKBtn_Click);
			// 
			// StornoBtn
			// 
			this.StornoBtn.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.StornoBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.StornoBtn.Location = new System.Drawing.Point(413, 327);
			this.StornoBtn.Name = "StornoBtn";
			this.StornoBtn.Size = new System.Drawing.Size(75, 23);
			this.StornoBtn.TabIndex = 2;
			this.StornoBtn.Text = "Storno";
			this.StornoBtn.Click += new System.EventHandler(this.StornoBtn_Click);
			// 
			// IdentittySel
			// 
			this.IdentittySel.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.IdentittySel.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							this.columnHeader2,
																							this.columnHeader3,
																							this.columnHeader4,
																							this.columnHeader5});
			this.IdentittySel.Location = new System.Drawing.Point(8, 8);
			this.IdentittySel.MultiSelect = false;
			this.IdentittySel.Name = "IdentittySel";
			this.IdentittySel.Size = new System.Drawing.Size(558, 311);
			this.IdentittySel.TabIndex = 4;
			this.IdentittySel.UseCompatibleStateImageBehavior = false;
			this.IdentittySel.View = System.Windows.Forms.View.Details;
			this.IdentittySel.SelectedIndexChanged += new System.EventHandler(this.IdentittySel_SelectedIndexChanged);
			this.IdentittySel.DoubleClick += new System.EventHandler(this.IdentittySel_doubleClick);
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Identifikátor uživatele";
			this.columnHeader2.Width = 120;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "AddressAD";
			this.columnHeader3.Width = 115;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Certifikát";
			this.columnHeader4.Width = 219;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "Typ Identity";
			this.columnHeader5.Width = 77;
			// 
			// addIdent
			// 
			this.addIdent.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.addIdent.Location = new System.Drawing.Point(8, 328);
			this.addIdent.Name = "addIdent";
			this.addIdent.Size = new System.Drawing.Size(134, 23);
			this.addIdent.TabIndex = 5;
			this.addIdent.Text = "Přidat novou identitu";
			this.addIdent.UseVisualStyleBackColor = true;
			this.addIdent.Click += new System.EventHandler(this.addIdent_Click);
			// 
			// editBtn
			// 
			this.editBtn.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.editBtn.Location = new System.Drawing.Point(157, 328);
			this.editBtn.Name = "editBtn";
			this.editBtn.Size = new System.Drawing.Size(55, 23);
			this.editBtn.TabIndex = 6;
			this.editBtn.Text = "Upravit";
			this.editBtn.UseVisualStyleBackColor = true;
			this.editBtn.Click += new System.EventHandler(this.editBtn_Click);
			// 
			// deleteBtn
			// 
			this.deleteBtn.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.deleteBtn.Location = new System.Drawing.Point(218, 328);
			this.deleteBtn.Name = "deleteBtn";
			this.deleteBtn.Size = new System.Drawing.Size(55, 23);
			this.deleteBtn.TabIndex = 7;
			this.deleteBtn.Text = "Smazat";
			this.deleteBtn.UseVisualStyleBackColor = true;
			this.deleteBtn.Click += new System.EventHandler(this.deleteBtn_Click);
			// 
			// Identita
			// 
			this.AcceptButton = this.OKBtn;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.StornoBtn;
			this.ClientSize = new System.Drawing.Size(574, 361);
			this.Controls.Add(this.deleteBtn);
			this.Controls.Add(this.editBtn);
			this.Controls.Add(this.addIdent);
			this.Controls.Add(this.IdentittySel);
			this.Controls.Add(this.StornoBtn);
			this.Controls.Add(this.OKBtn);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(550, 200);
			this.Name = "Identita";
			this.ShowInTaskbar = false;
			this.Text = "Vyberte prosím identitu, kterou chcete použít pro odeslání dat";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Zobrazi okno pro spravu identit daneho systemu.
		/// </summary>
		/// <param name="systemId"></param>
		public void EditIdentity(string systemId)
		{
			if (String.IsNullOrEmpty(systemId)) systemId = Constants.DEFAULT_SYSTEM_ID;
			this.Text = "Editace identit pro SystemID " + systemId;

			// No owner window is given, and the returned identity is dropped, so here the dialog
			// serves only to manage identities.
			SelectIdentity(systemId, null);
		}
		public VokoRegistryIdentity SelectIdentity(string systemId, System.Windows.Forms.IWin32Window owner)
		{
			if (String.IsNullOrEmpty(systemId)) systemId = Constants.DEFAULT_SYSTEM_ID;
			this.SystemId = systemId;

			_ReFillList(systemId);
			this.ShowDialog(owner);

			if (this.DialogResult == DialogResult.OK)
			{
				try
				{
					// The registry is read again and matched by identifier text rather than by
					// list position, so the returned object comes from the registry and not from
					// the list.
					VokoRegistry rgstr = new VokoRegistry();
					// Column 0 holds IdentValue, as written by _ReFillList. With no row selected,
					// this indexer throws and the catch below resets DialogResult and returns
					// null.
					string name = this.IdentittySel.SelectedItems[0].SubItems[0].Text;

					foreach (VokoRegistryIdentity ident in rgstr.GetIdentity(systemId))
					{
						if (name == ident.IdentValue)
						{
							return ident;
						}
					}
					// No registry entry matches the selected identifier: null is returned even
					// though the user pressed OK.
					return null;
				}
				catch
				{
					this.DialogResult = DialogResult.None;
					return null;
				}
			}
			else
				return null;
		}

		// 
		// privates
		//

		/// <summary>
		/// Naplni seznam s daty knihovnou vokoiu
		/// </summary>
		private void _ReFillList(string systemId)
		{
			VokoRegistry vokoiu = new VokoRegistry();
			
			List<VokoRegistryIdentity> il = vokoiu.GetIdentity(systemId);
			// A null result leaves the current rows in place; only a non-null list clears and
			// rebuilds them.
			if (il != null)
			{
				// naplnit seznam
				this.IdentittySel.Items.Clear();
				ListViewItem lvi;
				foreach(VokoRegistryIdentity ident in il)
				{
					// The cells follow the four column headers: identifier, AddressAD, certificate
					// text, identity type.
					lvi = this.IdentittySel.Items.Add(ident.IdentValue);
					lvi.SubItems.Add(ident.AddressAD);
					// A certificate lookup that throws becomes a cell holding the hash, so one bad
					// entry does not stop the rest of the list from filling.
					try
					{
						if (!String.IsNullOrEmpty(ident.CertHash))
							lvi.SubItems.Add(_CertInfo(ident.CertHash));
						else
							lvi.SubItems.Add("-- nezadán --");
					}
					catch
					{
						lvi.SubItems.Add("Certifikát nenalezen: " + ident.CertHash);
					}
					
					lvi.SubItems.Add(ident.IdentType);
				}
			}
		}

		/// <summary>
		/// funkce, ktera z certifikatu s hashem certHash vrati textovy identifikator "Organizace - Osoba (Identifikator)"
		/// </summary>
		/// <param name="certHash"></param>
		/// <returns></returns>
		private string _CertInfo(string certHash)
		{
			return VokoCertificate.GetCertInfo(certHash, false);
		}

		//
		// handlers
		//

		/// <summary>
		/// hander pro click na Storno
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void StornoBtn_Click(object sender, System.EventArgs e)
		{
			// The designer also gives this button DialogResult.Cancel; SelectIdentity returns null
			// for any result other than OK.
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}
		/// <summary>
		/// handler pro click na OK
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OKBtn_Click(object sender, System.EventArgs e)
		{
			// Reached by a click or by Enter, since OKBtn is the AcceptButton; SelectIdentity then
			// looks up the selected row.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// handler knoflika prodani nove indentity -> zobrazi okno pro dodani soubotu ident/key
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void addIdent_Click(object sender, System.EventArgs e)
		{
			CreateIdentity crid = new CreateIdentity();
			crid.AddIdentity(this.SystemId, null);

			// The list is read again only when the CreateIdentity dialog ended with OK.
			if (crid.DialogResult == DialogResult.OK)	// refill list
				_ReFillList(this.SystemId);
		}
		/// <summary>
		/// handler pro doule leftclick na seznamu
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void IdentittySel_doubleClick(object sender, System.EventArgs e)
		{
			// A double-click accepts in the same way as OK.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void IdentittySel_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// handler pro editaci vybrane identity
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void editBtn_Click(object sender, System.EventArgs e)
		{
			try
			{
                CreateIdentity crid = new CreateIdentity();
				// Passes the identifier text of the selected row. With none selected this indexer
				// throws, and any exception in this block shows the selection message.
				crid.EditIdentity(this.SystemId, this.IdentittySel.SelectedItems[0].Text, null);
				if (crid.DialogResult == DialogResult.OK)	// refill list
					_ReFillList(this.SystemId);
			}
			catch
			{
				MessageBox.Show("Pro úpravu musíte označit některou z výše uvedených identit.");
			}
		}
		
		/// <summary>
		/// handler pro smazani identity
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void deleteBtn_Click(object sender, System.EventArgs e)
		{
			try
			{
				String idName = this.IdentittySel.SelectedItems[0].Text;
				// Button1 (Yes) is the default; the registry entry is removed only on Yes.
				if (MessageBox.Show("Chcete opravdu smazat identitu \"" + idName + "\"?", 
					"Smazat identitu", 
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Question,
					MessageBoxDefaultButton.Button1) == DialogResult.Yes)
				{
					VokoRegistry vr = new VokoRegistry();
					vr.RemoveIdentity(this.SystemId, idName);
					_ReFillList(this.SystemId);
				}
			}
			catch (Exception ex)
			{
				// Nothing selected, or the removal failed; the list is read again either way.
				MessageBox.Show(this.IdentittySel.SelectedItems.Count == 0 ? "Pro úpravu musíte označit některou z výše uvedených identit." : "Identitu se nepodařilo smazat: " + ex.Message);
				_ReFillList(this.SystemId);
			}
		}
	}
}
