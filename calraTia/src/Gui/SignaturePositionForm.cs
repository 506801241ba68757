using System;
using System.Windows.Forms;

namespace calraTia.Gui
{
	/// <summary>
	/// Форма для установки координат и размеров подписи на pdf файле
	/// </summary>
	public partial class SignaturePositionForm : Form
	{
		public SignaturePositionForm()
		{
			InitializeComponent();
		}

		public string PdfFilePath
		{
			get
			{
				return _PdfViewerControl.PdfFilePath;
			}
			set
			{
				_PdfViewerControl.PdfFilePath = value;
			}
		}

		public void GoToPage(int pageNum)
		{
			_PdfViewerControl.GoToPage(pageNum);
		}

		private void SignaturePositionForm_Load(object sender, EventArgs e)
		{
			// определим размеры и координаты формы на экране
			int frmLeft = this.Left;
			int frmTop = this.Top;
			int frmWidth = 940; // крупнее чем на читабельном нетбуке при разрешении 1024x600
			int frmHeight = 700;

			// Clamping uses the working area of the monitor holding the form, which excludes the
			// taskbar.
			Screen frmScreen = Screen.FromControl(this);

			// выровняем размеры и координаты окон под видимую рабочую область экрана
			frmWidth = frmWidth < 100 ? 100 : frmWidth > frmScreen.WorkingArea.Width ? frmScreen.WorkingArea.Width : frmWidth;
			// Size ends up as the smaller of the preset and the working area, e.g. a 1024x560
			// working area gives 940x560.
			frmHeight = frmHeight < 100 ? 100 : frmHeight > frmScreen.WorkingArea.Height ? frmScreen.WorkingArea.Height : frmHeight;

			// выровняем координаты формы под видимую рабочую область экрана
			int scrnOffsetLeft = frmScreen.WorkingArea.X;
			int scrnOffsetTop = frmScreen.WorkingArea.Y;
			// Size is clamped first, so a form pulled back from the right or bottom edge by its
			// width never passes the left or top edge.
			frmLeft = frmLeft < scrnOffsetLeft ? scrnOffsetLeft
					: frmLeft + frmWidth > scrnOffsetLeft + frmScreen.WorkingArea.Width ? scrnOffsetLeft + frmScreen.WorkingArea.Width - frmWidth
					: frmLeft;
			frmTop = frmTop < scrnOffsetTop ? scrnOffsetTop
					: frmTop + frmHeight > scrnOffsetTop + frmScreen.WorkingArea.Height ? scrnOffsetTop + frmScreen.WorkingArea.Height - frmHeight
					: frmTop;

			this.SetBounds(frmLeft,
						frmTop,
						frmWidth,
						frmHeight);
		}
	}
}
