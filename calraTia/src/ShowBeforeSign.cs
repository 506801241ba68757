using System;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;

namespace calraTia
{
	/// <summary>
	/// Potvrzovaci okno pred podpisem: kdo podepisuje a co se podepisuje.
	/// </summary>
	internal class ShowBeforeSign : System.Windows.Forms.Form
	{
		private string _PdfFilePath;
		private System.Windows.Forms.Label signerLbl;
		private System.Windows.Forms.TextBox signerBox;
		private System.Windows.Forms.Label docLbl;
		private System.Windows.Forms.TextBox docBox;
		private System.Windows.Forms.Button pdfBtn;
		private System.Windows.Forms.Button RetryBtn;
		private System.Windows.Forms.Button OKBtn;
		private System.Windows.Forms.Button StornoBtn;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		//
		// public interface
		//

		public ShowBeforeSign()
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
		/// Zobrazi potvrzeni pred podpisem. Vysledek je v DialogResult: OK podepsat, Cancel storno,
		/// Retry jiny certifikat.
		/// </summary>
		/// <param name="doc">podepisovany dokument</param>
		/// <param name="signerInfo">popis podepisujiciho (certifikat, identita)</param>
		/// <param name="a">callers always pass true</param>
		/// <param name="b">callers always pass true</param>
		/// <param name="xsltType">"Path" - xslPath je soubor, "SourceCode" - xslPath je samotne XSLT</param>
		/// <param name="xslPath">XSLT pro zobrazeni dokumentu</param>
		/// <param name="pdfFilePath">PDF k nahledu (null = bez PDF)</param>
		/// <param name="tempPath">docasny adresar dotazu</param>
		/// <param name="owner"></param>
		/// <param name="includeXmlStr">pridat i text XML</param>
		/// <param name="SystemID">SystemID do titulku</param>
		public void ShowBefSign(ref XmlDocument doc, string signerInfo, bool a, bool b, string xsltType, string xslPath, string pdfFilePath, string tempPath, IWin32Window owner, bool includeXmlStr = false, string SystemID = null)
		{
			if (!String.IsNullOrEmpty(SystemID)) this.Text = this.Text + " - SystemID " + SystemID;
			this.signerBox.Text = signerInfo;

			string text;
			if (!String.IsNullOrEmpty(xsltType) && !String.IsNullOrEmpty(xslPath))
			{
				text = _Transform(doc, xsltType, xslPath);
				if (includeXmlStr) text = text + Environment.NewLine + Environment.NewLine + doc.OuterXml;
			}
			else
				text = doc.OuterXml;
			this.docBox.Text = text;

			_PdfFilePath = pdfFilePath;
			this.pdfBtn.Visible = !String.IsNullOrEmpty(pdfFilePath);

			this.ShowDialog(owner);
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
			this.signerLbl = new System.Windows.Forms.Label();
			this.signerBox = new System.Windows.Forms.TextBox();
			this.docLbl = new System.Windows.Forms.Label();
			this.docBox = new System.Windows.Forms.TextBox();
			this.pdfBtn = new System.Windows.Forms.Button();
			this.RetryBtn = new System.Windows.Forms.Button();
			this.OKBtn = new System.Windows.Forms.Button();
			this.StornoBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// signerLbl
			// 
			this.signerLbl.Location = new System.Drawing.Point(8, 8);
			this.signerLbl.Name = "signerLbl";
			this.signerLbl.Size = new System.Drawing.Size(200, 16);
			this.signerLbl.TabIndex = 6;
			this.signerLbl.Text = "Podepisuje:";
			// 
			// signerBox
			// 
			this.signerBox.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.signerBox.Location = new System.Drawing.Point(8, 26);
			this.signerBox.Name = "signerBox";
			this.signerBox.ReadOnly = true;
			this.signerBox.Size = new System.Drawing.Size(618, 20);
			this.signerBox.TabIndex = 4;
			// 
			// docLbl
			// 
			this.docLbl.Location = new System.Drawing.Point(8, 54);
			this.docLbl.Name = "docLbl";
			this.docLbl.Size = new System.Drawing.Size(200, 16);
			this.docLbl.TabIndex = 7;
			this.docLbl.Text = "Podepisovaný dokument:";
			// 
			// docBox
			// 
			this.docBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.docBox.Location = new System.Drawing.Point(8, 72);
			this.docBox.Multiline = true;
			this.docBox.Name = "docBox";
			this.docBox.ReadOnly = true;
			this.docBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.docBox.Size = new System.Drawing.Size(618, 330);
			this.docBox.TabIndex = 5;
			this.docBox.WordWrap = false;
			// 
			// pdfBtn
			// 
			this.pdfBtn.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.pdfBtn.Location = new System.Drawing.Point(8, 410);
			this.pdfBtn.Name = "pdfBtn";
			this.pdfBtn.Size = new System.Drawing.Size(100, 23);
			this.pdfBtn.TabIndex = 3;
			this.pdfBtn.Text = "Zobrazit PDF";
			this.pdfBtn.Visible = false;
			this.pdfBtn.Click += new System.EventHandler(this.pdfBtn_Click);
			// 
			// RetryBtn
			// 
			this.RetryBtn.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.RetryBtn.Location = new System.Drawing.Point(364, 410);
			this.RetryBtn.Name = "RetryBtn";
			this.RetryBtn.Size = new System.Drawing.Size(100, 23);
			this.RetryBtn.TabIndex = 2;
			this.RetryBtn.Text = "Jiný certifikát";
			this.RetryBtn.Click += new System.EventHandler(this.RetryBtn_Click);
			// 
			// OKBtn
			// 
			this.OKBtn.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBtn.Location = new System.Drawing.Point(470, 410);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.Size = new System.Drawing.Size(75, 23);
			this.OKBtn.TabIndex = 0;
			this.OKBtn.Text = "Podepsat";
			// 
			// StornoBtn
			// 
			this.StornoBtn.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.StornoBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.StornoBtn.Location = new System.Drawing.Point(551, 410);
			this.StornoBtn.Name = "StornoBtn";
			this.StornoBtn.Size = new System.Drawing.Size(75, 23);
			this.StornoBtn.TabIndex = 1;
			this.StornoBtn.Text = "Storno";
			// 
			// ShowBeforeSign
			// 
			this.AcceptButton = this.OKBtn;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.StornoBtn;
			this.ClientSize = new System.Drawing.Size(634, 443);
			this.Controls.Add(this.StornoBtn);
			this.Controls.Add(this.OKBtn);
			this.Controls.Add(this.RetryBtn);
			this.Controls.Add(this.pdfBtn);
			this.Controls.Add(this.docBox);
			this.Controls.Add(this.docLbl);
			this.Controls.Add(this.signerBox);
			this.Controls.Add(this.signerLbl);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(500, 250);
			this.Name = "ShowBeforeSign";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Potvrzení podpisu";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		//
		// privates
		//

		/// <summary>
		/// Vrati vystup XSLT pro dokument; xsltType "Path" = soubor, "SourceCode" = text XSLT.
		/// </summary>
		private string _Transform(XmlDocument doc, string xsltType, string xslPath)
		{
			XslCompiledTransform xslt = new XslCompiledTransform();
			if (xsltType == "SourceCode")
				xslt.Load(XmlReader.Create(new StringReader(xslPath)));
			else
				xslt.Load(xslPath);

			XmlWriterSettings settings = xslt.OutputSettings.Clone();
			settings.OmitXmlDeclaration = true;
			using (StringWriter sw = new StringWriter())
			{
				using (XmlWriter xw = XmlWriter.Create(sw, settings))
					xslt.Transform(doc, null, xw);
				return sw.ToString();
			}
		}

		//
		// handlers
		//

		/// <summary>
		/// nahled PDF
		/// </summary>
		private void pdfBtn_Click(object sender, System.EventArgs e)
		{
			using (Gui.SignaturePositionForm spf = new Gui.SignaturePositionForm())
			{
				spf.PdfFilePath = _PdfFilePath;
				spf.ShowDialog(this);
			}
		}

		/// <summary>
		/// Jiny certifikat: Com sestavi dotaz znovu a certifikat se vybira znovu.
		/// </summary>
		private void RetryBtn_Click(object sender, System.EventArgs e)
		{
			// QueryCreator asks for the certificate again only when it is not remembered; the
			// same is done by VokoCertificate after a certificate error.
			new VokoRegistry().RememCertInfo = "false";
			this.DialogResult = DialogResult.Retry;
			this.Close();
		}
	}
}
