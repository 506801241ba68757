namespace calraTia.Gui
{
	partial class SignaturePositionForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this._PdfViewerControl = new PdfViewerControl();
			this.SuspendLayout();
			// 
			// _PdfViewerControl
			// 
			this._PdfViewerControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this._PdfViewerControl.Location = new System.Drawing.Point(0, 0);
			this._PdfViewerControl.Name = "_PdfViewerControl";
			this._PdfViewerControl.Size = new System.Drawing.Size(825, 603);
			this._PdfViewerControl.TabIndex = 0;
			// 
			// SignaturePositionForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(825, 638);
			this.Controls.Add(this._PdfViewerControl);
			this.Name = "SignaturePositionForm";
			this.Text = "SignaturePositionForm";
			this.Load += new System.EventHandler(this.SignaturePositionForm_Load);
			this.ResumeLayout(false);
		}

		private PdfViewerControl _PdfViewerControl;
	}
}
