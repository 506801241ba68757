/*
 * Shows one page of a PDF at a time as a bitmap, with first, previous, next and last buttons and a
 * page number box. Setting PdfFilePath closes any open iTextSharp reader and opens the new file,
 * which supplies the page count and page sizes. The page image comes from PdfRenderer, which the
 * static constructor points at pdftoppm.exe in a poppler folder under the application's startup
 * folder. Every navigation path goes through GoToPage, which clamps the number, updates the
 * buttons and the box, and then calls RenderPage. Resizing the control renders the current page
 * again at the new size.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml.XPath;

using calraTia.Internal;

namespace calraTia.Gui
{
	/// <summary>
	/// Summary description for PdfViewerControl.
	/// </summary>
	public class PdfViewerControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Runs once before the first instance is created, so the tool path is set before any page
		/// can be rendered.
		/// </summary>
		static PdfViewerControl()
		{
			PdfRenderer.SetPdfRenderingUtilityPath(Path.Combine(Application.StartupPath, @"poppler\pdftoppm.exe"));
		}

		private readonly PdfRenderer _Renderer = new PdfRenderer();

		private string _PdfFilePath;
		/// <summary>
		/// Non-null only while a file is open; GoToPage and RenderPage treat null as no document
		/// and clear the display.
		/// </summary>
		private iTextSharp.text.pdf.PdfReader _PdfReader;
		/// <summary>
		/// Bitmap decoded from the render output; the picture box shows a separate copy of it.
		/// </summary>
		private Bitmap _CurrentPageImage;
		/// <summary>
		/// 1-based page currently shown; GoToPage keeps it within 1.._TotalPages.
		/// </summary>
		private int _CurrentPageNum;
		private int _TotalPages;

		public string PdfFilePath
		{
			get
			{
				return _PdfFilePath;
			}
			// A missing file, including a null path, makes LoadFile throw; the display is cleared
			// first and the exception then reaches the caller.
			set
			{
				this.CloseFile();
				_PdfFilePath = value;
				this.LoadFile();
			}
		}

		public bool AllowSignaturePlacement { get; set; }
		public Point? SignaturePlacement { get; set; } 
		public Rectangle? SignatureSize { get; set; }
		public int SignaturePage { get; set; }

		private void CloseFile()
		{
			if (_PdfReader != null)
				_PdfReader.Close();
			_PdfReader = null;
		}

		private void LoadFile()
		{
			try
			{
				if (!File.Exists(_PdfFilePath))
					throw new FileNotFoundException("PDF file not found: " + _PdfFilePath);

				_PdfReader = new iTextSharp.text.pdf.PdfReader(_PdfFilePath);
				_TotalPages = _PdfReader.NumberOfPages;
				_TotalPagesLabel.Text = "/ " + _TotalPages;
				this.GoToPage(1);
				this.RenderPage(1);
			}
			catch
			{
				// With the reader closed, GoToPage(0) blanks the page number box and the image
				// before the error is rethrown.
				this.CloseFile();
				_TotalPages = 0;
				_TotalPagesLabel.Text = "/ --";
				this.GoToPage(0);
				throw;
			}
		}

		private void RenderPage(int pageNum)
		{
			if (_PdfReader == null)
			{
				_PdfPicBox.Image = null;
				return;
			}

			// Size with the page rotation applied, so a rotated page is measured the way it is
			// displayed.
			iTextSharp.text.Rectangle currentPageSize = _PdfReader.GetPageSizeWithRotation(pageNum);
			float pageAspectRatio = currentPageSize.Width / currentPageSize.Height;
			float containerAspectRatio = (float)_PdfPicBox.Width / _PdfPicBox.Height;
			int width;
			// Picks the width passed to the renderer. With the default 810x569 box (ratio about
			// 1.42), an A4 portrait page of 595x842 (0.71) takes the else branch and gets 569. A
			// 842x595 landscape page (1.415) also takes it and gets 569*842/595 = 805. A 1000x500
			// page (ratio 2) takes this branch and gets 810.
			if (pageAspectRatio > containerAspectRatio)
			{
				width = currentPageSize.Width < currentPageSize.Height ? (int)(_PdfPicBox.Width * currentPageSize.Height / currentPageSize.Width) : _PdfPicBox.Width;
			}
			else
			{
				width = currentPageSize.Width < currentPageSize.Height ? _PdfPicBox.Height : (int)(_PdfPicBox.Height * currentPageSize.Width / currentPageSize.Height);
			}

			// 1048576 is only the starting capacity; the memory stream grows if the rendered image
			// is larger.
			var stream = new MemoryStream(1048576);
			_Renderer.Render(_PdfFilePath, stream, pageNum, width);
			// Rewound so the Bitmap constructor reads the image from its first byte.
			stream.Position = 0;

			// The previous page's bitmaps are released once the new page replaces them.
			Image previousImage = _PdfPicBox.Image;
			if (_CurrentPageImage != null) _CurrentPageImage.Dispose();
            _CurrentPageImage = new Bitmap(stream);
			_PdfPicBox.Image = new Bitmap(_CurrentPageImage);
			if (previousImage != null) previousImage.Dispose();
		}

		public PdfViewerControl()
		{
			InitializeComponent();
		}

		public void GoToPage(int pageNum)
		{
			if (_PdfReader == null)
			{
				_PageNumBox.Text = "";
				_PdfPicBox.Image = null;
				return;
			}

			// Out-of-range requests are clamped, e.g. 0 becomes 1 and 9 in a 5-page file becomes
			// 5, so the previous and next handlers need no bounds checks.
			if (pageNum < 1)
			{
				_CurrentPageNum = 1; 
			}
			else if (pageNum > _TotalPages)
			{
				_CurrentPageNum = _TotalPages;
			}
			else
			{
				_CurrentPageNum = pageNum;
			}
			// At either end, the buttons that could not move the page are disabled.
			_FirstPageButton.Enabled = _CurrentPageNum > 1;
			_PrevPageButton.Enabled = _CurrentPageNum > 1;
			_NextPageButton.Enabled = _CurrentPageNum < _TotalPages;
			_LastPageButton.Enabled = _CurrentPageNum < _TotalPages;
			_PageNumBox.Text = _CurrentPageNum.ToString();
			this.RenderPage(_CurrentPageNum);
		}

		private void _FirstPageButton_Click(object sender, System.EventArgs e)
		{
			this.GoToPage(1);
		}
		private void _PrevPageButton_Click(object sender, System.EventArgs e)
		{
			this.GoToPage(_CurrentPageNum - 1);
		}

		private void _NextPageButton_Click(object sender, System.EventArgs e)
		{
			this.GoToPage(_CurrentPageNum + 1);
		}

		private void _LastPageButton_Click(object sender, System.EventArgs e)
		{
			this.GoToPage(_TotalPages);
		}

		private void _PageNumBox_Leave(object sender, System.EventArgs e)
		{
			int pageNum;
			// Text that is not a whole number, or that names the page already shown, only restores
			// the current number. Any other number goes to GoToPage, which clamps it.
			if (int.TryParse(_PageNumBox.Text, out pageNum) && pageNum != _CurrentPageNum)
			{
				this.GoToPage(pageNum);
			}
			else
			{
				_PageNumBox.Text = _CurrentPageNum.ToString();
			}
		}

		private void _PageNumBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Return applies the typed number the same way as leaving the box.
			if (e.KeyCode == Keys.Return)
			{
				int pageNum;
				if (int.TryParse(_PageNumBox.Text, out pageNum) && pageNum != _CurrentPageNum)
				{
					this.GoToPage(pageNum);
				}
				else
				{
					_PageNumBox.Text = _CurrentPageNum.ToString();
				}
			}
		}

		private void PdfViewerControl_Resize(object sender, EventArgs e)
		{
			// Before a file is loaded the reader is null, so this only clears the image.
			this.RenderPage(_CurrentPageNum);
		}


		#region Component Designer generated code
		
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.PictureBox _PdfPicBox;
		private System.Windows.Forms.Button _LastPageButton;
		private System.Windows.Forms.Button _NextPageButton;
		private System.Windows.Forms.Button _FirstPageButton;
		private System.Windows.Forms.Button _PrevPageButton;
		private System.Windows.Forms.Label _TotalPagesLabel;
		private System.Windows.Forms.TextBox _PageNumBox;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Closes the PDF reader together with the designer components.
				this.CloseFile();
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this._PdfPicBox = new System.Windows.Forms.PictureBox();
            this._LastPageButton = new System.Windows.Forms.Button();
            this._NextPageButton = new System.Windows.Forms.Button();
            this._FirstPageButton = new System.Windows.Forms.Button();
            this._PrevPageButton = new System.Windows.Forms.Button();
            this._TotalPagesLabel = new System.Windows.Forms.Label();
            this._PageNumBox = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this._PdfPicBox)).BeginInit();
            this.SuspendLayout();
            // 
            // _PdfPicBox
            // 
            this._PdfPicBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._PdfPicBox.Location = new System.Drawing.Point(3, 31);
            this._PdfPicBox.Name = "_PdfPicBox";
            this._PdfPicBox.Size = new System.Drawing.Size(810, 569);
            this._PdfPicBox.TabIndex = 13;
            this._PdfPicBox.TabStop = false;
            // 
            // _LastPageButton
            // 
            this._LastPageButton.Location = new System.Drawing.Point(269, 3);
            this._LastPageButton.Name = "_LastPageButton";
            this._LastPageButton.Size = new System.Drawing.Size(28, 22);
            this._LastPageButton.TabIndex = 12;
            this._LastPageButton.Text = ">>";
            this._LastPageButton.UseVisualStyleBackColor = true;
            this._LastPageButton.Click += new System.EventHandler(this._LastPageButton_Click);
            // 
            // _NextPageButton
            // 
            this._NextPageButton.Location = new System.Drawing.Point(235, 3);
            this._NextPageButton.Name = "_NextPageButton";
            this._NextPageButton.Size = new System.Drawing.Size(28, 22);
            this._NextPageButton.TabIndex = 11;
            this._NextPageButton.Text = ">";
            this._NextPageButton.UseVisualStyleBackColor = true;
            this._NextPageButton.Click += new System.EventHandler(this._NextPageButton_Click);
            // 
            // _FirstPageButton
            // 
            this._FirstPageButton.Location = new System.Drawing.Point(60, 3);
            this._FirstPageButton.Name = "_FirstPageButton";
            this._FirstPageButton.Size = new System.Drawing.Size(28, 22);
            this._FirstPageButton.TabIndex = 10;
            this._FirstPageButton.Text = "<<";
            this._FirstPageButton.UseVisualStyleBackColor = true;
            this._FirstPageButton.Click += new System.EventHandler(this._FirstPageButton_Click);
            // 
            // _PrevPageButton
            // 
            this._PrevPageButton.Location = new System.Drawing.Point(94, 3);
            this._PrevPageButton.Name = "_PrevPageButton";
            this._PrevPageButton.Size = new System.Drawing.Size(28, 22);
            this._PrevPageButton.TabIndex = 9;
            this._PrevPageButton.Text = "<";
            this._PrevPageButton.UseVisualStyleBackColor = true;
            this._PrevPageButton.Click += new System.EventHandler(this._PrevPageButton_Click);
            // 
            // _TotalPagesLabel
            // 
            this._TotalPagesLabel.AutoSize = true;
            this._TotalPagesLabel.Location = new System.Drawing.Point(182, 7);
            this._TotalPagesLabel.Name = "_TotalPagesLabel";
            this._TotalPagesLabel.Size = new System.Drawing.Size(15, 13);
            this._TotalPagesLabel.TabIndex = 8;
            this._TotalPagesLabel.Text = "/ ";
            // 
            // _PageNumBox
            // 
            this._PageNumBox.Location = new System.Drawing.Point(128, 4);
            this._PageNumBox.Name = "_PageNumBox";
            this._PageNumBox.Size = new System.Drawing.Size(48, 20);
            this._PageNumBox.TabIndex = 7;
            this._PageNumBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this._PageNumBox_KeyDown);
            this._PageNumBox.Leave += new System.EventHandler(this._PageNumBox_Leave);
            // 
            // PdfViewerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._PdfPicBox);
            this.Controls.Add(this._LastPageButton);
            this.Controls.Add(this._NextPageButton);
            this.Controls.Add(this._FirstPageButton);
            this.Controls.Add(this._PrevPageButton);
            this.Controls.Add(this._TotalPagesLabel);
            this.Controls.Add(this._PageNumBox);
            this.Name = "PdfViewerControl";
            this.Size = new System.Drawing.Size(816, 603);
            this.Resize += new System.EventHandler(this.PdfViewerControl_Resize);
            ((System.ComponentModel.ISupportInitialize)(this._PdfPicBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		#endregion
	}
}
