/*
 * Provides a page control for Windows Forms that paints a colored header with a title, an optional
 * darker strip on the right of the header holding status text, and a footer panel that hosts a
 * single custom button. Most sizes go through TwUtil.GetDPIScaledValue, and OnResize moves and
 * resizes the footer and its button. Turning on ShowLoadingBar starts a timer whose ticks only
 * invalidate the control. The loading animation advances during each OnPaint through
 * LoadingBarState. Clicks on the footer button are passed to OnCustomButtonClick subscribers, with
 * the page as sender.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using BelreTo.Styles;
using BelreTo.Utils;

namespace BelreTo.Controls
{
    [Designer(typeof(ParentControlDesigner))]
    public class TwPageView : TwPanel
	{
		/// <summary>
		/// Static key shared by all instances; it finds the click handlers in each instance's own
		/// customClickEventDelegates list.
		/// </summary>
		private static readonly object customClickEventKey = new object();
		/// <summary>
		/// Unscaled pixel values, multiplied for DPI where used. FooterOffsetAll is the footer's
		/// margin from the left, right and bottom edges.
		/// </summary>
		protected const int FooterOffsetAll = 10;
        protected const int FooterHeight = 60;
        protected const int HeaderHeight = 70;
		protected const int SubHeaderWidth = 140;
		/// <summary>
		/// The loading indicator draws five circles. The active one shrinks from 7 down to
		/// LoadingCircleMin, and the others are drawn at LoadingCircleMin.
		/// </summary>
		private const int LoadingCircleCount = 5;
		private const int LoadingCircleDistance = 10;
		private const int LoadingCircleMin = 4;

		protected TwButton customFooterButton = new TwButton();
		protected ITwStyle TwStyle = new TwDefaultStyle();


		private Font TitleFont;
		private Font StatusFont;

		private string titleText = "";

		[Description(""), Browsable(true), Category("Style")]
		public string TitleText
		{
			get { return titleText; }
			set { titleText = value; }
		}

		private string loadingText = "WAITING FOR CONNECTION";

        [Browsable(true), Description(""), Category("Style")]
        public bool CustomButtonVisible
        {
            get { return customButtonVisible; }
            // Also sets the live button, so the change takes effect right away.
            set { 
				customButtonVisible = value;
		        if (customFooterButton != null)
		        {
			        customFooterButton.Visible = customButtonVisible;
		        }
			}
        }
		public void SetHeaderBackgroundColor(Color color)
		{
			this.HeaderBackgroundColor = color;
			this.Invalidate();
		}
		public void ResetHeaderBackgroundColor()
		{
			// Reads the color from the current TwStyle, so the result can differ after SetTwStyle.
			this.HeaderBackgroundColor = TwStyle.GetControlHighlightColor();
			this.Invalidate();
		}

		private string customButtonText = "";

		[Description(""), Category("Style"), Browsable(true)]
		public string CustomButtonText
		{
			get { return customButtonText; }
			set { 
				customButtonText = value; 
				if (customFooterButton != null)
		        {
			        customFooterButton.Text = customButtonText;		         
		        }
			}
		}
		
		protected TwPanel footerPanel = new TwPanel();

		protected string StatusText = "";

		private bool footerPanelVisible = true;
		private bool customButtonVisible = true;
		private Timer animationLoop = new Timer();

		protected EventHandlerList customClickEventDelegates = new EventHandlerList();

		[Category("Style"), Description(""), Browsable(true)]
		public bool FooterVisible
		{
			get { return footerPanelVisible; }


			set
			{
				// A true value here doesn't force the footer to show:
				// UpdateFooterCustomButtonSizeLoc hides it again on resize when it is too narrow.
				footerPanelVisible = value;

				if (footerPanel != null)
				{
					footerPanel.Visible = footerPanelVisible;
				}
			}
		}

		internal void SetTwStyle(ITwStyle twStyle)
		{
			// Only the style reference and the button are updated. Fonts, header color and loading
			// colors keep the values set in the constructor.
			TwStyle = twStyle;
			customFooterButton.SetTwStyle(twStyle);
		}

		private bool subHeaderVisible = true;

		[Category("Style"), Description(""), Browsable(true)]
		public bool SubHeaderVisible
		{
			get { return subHeaderVisible; }
			set { subHeaderVisible = value; }
		}
		[Category("Style"), Description(""), Browsable(true)]
		public string LoadingText
		{
			get { return loadingText; }
			set { loadingText = value; }
		}

		private class LoadingBarState
		{
			public int position;
			public float size;
			public LoadingBarState(int position, float size)
			{
				this.position = position;
				this.size = size;
			}

			/// <summary>
			/// Called once per paint for the active circle. Going from 7 to 4 in steps of 0.06
			/// takes about 50 paints, then the next circle becomes active. After the fifth circle
			/// the position wraps back to 0.
			/// </summary>
			internal void Decrease()
			{
				size -= 0.06f;
				if (size <= LoadingCircleMin)
				{
					position += 1;
					size = 7;
				}
				if( position >= LoadingCircleCount )
				{
					position = 0;
					size = 7;
				}

			}
		}
		private LoadingBarState loadingBarState;

		private Color progressColor;
		private Brush brush;
		private Pen pen;
		/// <summary>
		/// X origin of the loading circles. It is set in OnResize and stays 0 until the first
		/// resize.
		/// </summary>
		float startPoint;
        private bool showLoadingBar = false;
		private Color HeaderBackgroundColor;

        [Description(""), Browsable(true), Category("Style")]
		public bool ShowLoadingBar
		{
			get { return showLoadingBar; }
			set
			{
				showLoadingBar = value;
				// Each true assignment calls StartAnimationLoop again, and a false assignment only
				// stops the timer.
				if (showLoadingBar)
				{
					StartAnimationLoop();
				}
				else
				{
					StopAnimationLoop();
				}
			}
		}

		protected int GetHeaderHeight()
		{
			return TwUtil.GetDPIScaledValue(HeaderHeight);
		}

		protected int GetSubHeaderWidth()
		{
			return TwUtil.GetDPIScaledValue(SubHeaderWidth);
		}

		public TwPageView()
		{
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		    DoubleBuffered = true;
			TitleText = "Title";

			this.Margin = new Padding(0);
			this.BackColor = Color.White;
			// The title font can be replaced by smaller ones in DrawTitle. The 18 pt size here is
			// only the starting size.
			this.TitleFont = new Font(TwStyle.GetFontFamily(), 18);
			this.StatusFont = new Font(TwStyle.GetFontFamily(), 9);
			this.HeaderBackgroundColor = TwStyle.GetControlHighlightColor();
			CreateCustomFooterButton();

			this.loadingBarState = new LoadingBarState(0, 7);
			// Uses a fresh default style rather than TwStyle, so the loading colors ignore any
			// style set later.
			this.progressColor = new TwDefaultStyle().GetControlHighlightColor();
			this.brush = new SolidBrush(progressColor);
			this.pen = new Pen(progressColor);

			// The footer panel is positioned from Width and Height as they are at construction;
			// OnResize repositions it later.
			InitializeFooterPanel();
		}

		private void CreateCustomFooterButton()
		{
			this.customFooterButton.Name = "customButton";
			this.customFooterButton.Size = new Size(200, 32);
			this.customFooterButton.Text = CustomButtonText;
			this.customFooterButton.Click += new EventHandler(AddSelectedButton_Click);
			// The button is added to the footer panel, not to the page, so its location is
			// relative to the footer.
			GetFooterPanel().Controls.Add(customFooterButton);
		}
		public void SetFooterVisible(bool visible)
		{ 
			footerPanelVisible = visible;
			footerPanel.Visible = visible;
		}
		public event EventHandler OnCustomButtonClick
		{
			add
			{
				this.customClickEventDelegates.AddHandler(customClickEventKey, value);
			}
			remove
			{
				this.customClickEventDelegates.RemoveHandler(customClickEventKey, value);
			}
		}
		private void AddSelectedButton_Click(object sender, EventArgs e)
		{
			// The entry is null when no one has subscribed, and the check skips the call in that
			// case.
			EventHandler handler = (EventHandler)this.customClickEventDelegates[customClickEventKey];
			if (handler != null) handler(this, new EventArgs());
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();
		}

		protected Point GetFooterLocation()
		{
			int x = TwUtil.GetDPIScaledValue(FooterOffsetAll);
			// At 100% scaling with Height 600, y = 600 - 10 - 60 = 530, which leaves a 10-pixel
			// bottom margin.
			int y = Height - TwUtil.GetDPIScaledValue(FooterOffsetAll) - TwUtil.GetDPIScaledValue(FooterHeight);
			return new Point(x, y);
		}

		private Size GetFooterSize()
		{
			int width = Width - TwUtil.GetDPIScaledValue(FooterOffsetAll) * 2;
			int height = TwUtil.GetDPIScaledValue(FooterHeight);
			return new Size(width, height);
		}

		protected Panel GetFooterPanel()
		{
			return footerPanel;
		}

		private void InitializeFooterPanel()
		{
			footerPanel.BackColor = TwStyle.GetControlForeColor();
            footerPanel.Location = GetFooterLocation();
			footerPanel.Size = GetFooterSize(); ;
			footerPanel.Name = "pageViewFooterPanel";
			this.Controls.Add(this.footerPanel);
		}

		protected override void OnLayout(System.Windows.Forms.LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			// Keeps the footer above child controls added to the page, so they can't cover it.
			footerPanel.BringToFront();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			 // Integer division. With Width 400, startPoint is 156 and the circles are drawn at x
			 // = 170, 184, 198, 212 and 226.
			 startPoint = Width / 2 - 44;
			footerPanel.Location = GetFooterLocation();
			footerPanel.Size = GetFooterSize(); ;
			footerPanel.BringToFront();
			UpdateFooterCustomButtonSizeLoc();
		}

		protected virtual int GetFooterMinimumVisibleWidth()
		{
			return 400;
		}

		private void UpdateFooterCustomButtonSizeLoc()
		{
			// Width 400 is the threshold, and a derived page can override it. Below it the footer
			// is hidden whatever FooterVisible says. Above it the footer is shown again only if
			// FooterVisible is true.
			if (GetFooterPanel().Width < GetFooterMinimumVisibleWidth())
			{
				GetFooterPanel().Visible = false;
			}
			else if (footerPanelVisible)
			{
				GetFooterPanel().Visible = true;
			}

			// Right-aligns the button 20 scaled pixels from the footer's right edge, and places it
			// at a scaled y of 15.
			customFooterButton.Location = new Point(GetFooterPanel().Width - customFooterButton.Width - TwUtil.GetDPIScaledValue(20), TwUtil.GetDPIScaledValue(FooterOffsetAll + 5));
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			base.OnLocationChanged(e);
			// A Fill-docked page is pinned to the parent's origin.
			if (this.Dock == DockStyle.Fill)
			{
				this.Location = new Point(0, 0);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// The order matters: the header is filled first, so the title and status text are
			// drawn over it.
			base.OnPaint(e);
			DrawHeader(e);
			DrawTitle(e);
			DrawStatusText(e);

			if ( showLoadingBar )
			{
				DrawLoadingText(e.Graphics);
				DrawLoading(e.Graphics);
			}
		}

		private void DrawStatusText(PaintEventArgs e)
		{
			if (StatusText.Length == 0)
			{
				return;
			}

			SizeF TextSize = e.Graphics.MeasureString(this.StatusText, this.StatusFont);
			// Centers the text horizontally on the right strip, and vertically in the header. With
			// Width 800, a 140 strip and text 60 wide, x = 800 - 70 - 30 = 700. It is drawn even
			// when the strip is hidden.
			Rectangle destRect = new Rectangle((this.Width - GetSubHeaderWidth() / 2) - (int)TextSize.Width / 2, GetHeaderHeight() / 2 - (int)TextSize.Height / 2, (int)TextSize.Width + 10, (int)TextSize.Height);
			TextRenderer.DrawText(e.Graphics, this.StatusText, StatusFont, destRect, Color.White, TwStyle.GetControlHighlightDarkColor(), TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
		}

		private void DrawFooter(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;

			// Uses the same footer rectangle as GetFooterLocation and GetFooterSize, but footerH
			// here is not DPI-scaled.
			int footerX = TwUtil.GetDPIScaledValue(FooterOffsetAll);
			int footerY = this.Height - TwUtil.GetDPIScaledValue(FooterOffsetAll) - TwUtil.GetDPIScaledValue(FooterHeight);
			int footerW = this.Width - TwUtil.GetDPIScaledValue(FooterOffsetAll) * 2;
			int footerH = FooterHeight;
			using (Brush footerBg = new SolidBrush(TwStyle.GetControlForeColor()))
			{
				g.FillRectangle(footerBg, footerX, footerY, footerW, footerH);
			}
		}

		private void DrawTitle(PaintEventArgs e)
		{
			SizeF TextSize = e.Graphics.MeasureString(this.TitleText, this.TitleFont);
			// Shrinks the font one point at a time until the title plus 15 pixels fits the width,
			// stopping once the size drops below 3. The smaller font stays in TitleFont, so later
			// paints start from it.
			while (TextSize.Width + 15 > this.Width)
			{
				TitleFont = new Font(TwStyle.GetFontFamily(), TitleFont.Size - 1);
				TextSize = e.Graphics.MeasureString(this.TitleText, this.TitleFont);
				if (TitleFont.Size < 3)
				{
					break;
				}
			}

			// The x offset uses FooterOffsetAll unscaled, and the title is centered vertically in
			// the header band.
			Rectangle destRect = new Rectangle(FooterOffsetAll, GetHeaderHeight() / 2 - (int)TextSize.Height / 2, (int)TextSize.Width + FooterOffsetAll, (int)TextSize.Height);

			TextRenderer.DrawText(e.Graphics, this.titleText, this.TitleFont, destRect, Color.White, HeaderBackgroundColor, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
		}

		private void DrawHeader(PaintEventArgs pe)
		{
			Graphics g = pe.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.PixelOffsetMode = PixelOffsetMode.HighQuality;

			using( Brush headerBg = new SolidBrush(HeaderBackgroundColor))
			{
				// Filling from -1 to two pixels past each edge keeps the band flush with the
				// control's borders under anti-aliasing and the half-pixel offset.
				g.FillRectangle(headerBg, -1, -1, this.Width + 2, GetHeaderHeight() + 2);
			}

			if ( subHeaderVisible )
			{
				using( Brush subheaderBg = new SolidBrush(TwStyle.GetControlHighlightDarkColor()))
				{
					g.FillRectangle(subheaderBg, this.Width - GetSubHeaderWidth() - 1, -1, GetSubHeaderWidth() + 2, GetHeaderHeight() + 2);
				}
			}
		}
		private void DrawLoadingText(Graphics graphics)
		{
			Size textSize = new Size(50, 20);
			textSize = TextRenderer.MeasureText(graphics, LoadingText, this.Font, textSize, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			// Centers the text horizontally, and places its bottom LoadingCircleDistance pixels
			// above the vertical middle where the circles are drawn.
			Rectangle bounds = new Rectangle(this.Width / 2 - textSize.Width / 2, this.Height / 2 - textSize.Height - LoadingCircleDistance, textSize.Width, textSize.Height);
			TextRenderer.DrawText(graphics, LoadingText, this.Font, bounds, SystemColors.GrayText, this.BackColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
		}

		private void DrawLoading(Graphics graphics)
		{
			float x = startPoint;
			for (int i = 0; i < LoadingCircleCount; ++i)
			{
				float s = LoadingCircleMin;
				// Only the active circle advances its state, so each paint advances the animation
				// by one step, whatever caused the repaint.
				if (i == loadingBarState.position)
				{
					loadingBarState.Decrease();
					s = loadingBarState.size;
				}
				x += 14;
				// Each circle is filled and then outlined, centered on Height / 2.
				graphics.FillPie(brush, x, this.Height / 2 - s / 2, s, s, 0, 360);
				graphics.DrawEllipse(pen, x, this.Height / 2 - s / 2, s, s);
			}
		}

		private void StartAnimationLoop()
		{
			// Interval is in milliseconds. Each tick only invalidates the control, and the paint
			// then advances the animation.
			animationLoop.Interval = 5;
			animationLoop.Tick += new EventHandler(AnimationLoop_Tick);
			animationLoop.Start();
		}

		private void StopAnimationLoop()
		{
			animationLoop.Stop();
		}

		private void AnimationLoop_Tick(object sender, EventArgs e)
		{
			this.Invalidate();
		}


	}
}
