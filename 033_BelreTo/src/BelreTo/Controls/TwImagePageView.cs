/*
 * Shows a scrollable grid of thumbnail tiles for image files, PDF pages and in-memory bitmaps. It
 * also has an add tile that opens a file dialog, and footer buttons for selecting and deleting.
 * Each tile is a PictureBox named "imageID_" plus a counter that is never reused, and that name is
 * the key shared by imageFiles (path or "path_PageN"), imageOriginals (bitmap) and selectedImages.
 * Chosen files first get placeholder tiles on the UI thread; background threads then load
 * thumbnails and hand them back through UpdateControlImage. UpdateImageOrder recounts and lays out
 * the tiles after adds and deletes, and "Add selected" turns the chosen tiles into image
 * descriptions raised through OnAddSelected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml.Serialization;
using BelreTo.Data;
using BelreTo.Forms;
using BelreTo.Interface;
using BelreTo.Utils;
using BelreTo.Properties;

namespace BelreTo.Controls {
	[ Designer(typeof(ParentControlDesigner)) ]
	public class TwImagePageView : TwPageView {
		private readonly Point ButtonOffset = new Point(TwUtil.GetDPIScaledValue(15), TwUtil.GetDPIScaledValue(15));
		/// <summary>
		/// Footer buttons use this size unscaled, while tiles use the DPI-scaled ButtonSize below;
		/// UpdateFooterButtonsSizeLoc spaces the buttons by their actual Width.
		/// </summary>
		private readonly Size BottomButtonSize = new Size(120, 32);
		private readonly Size ButtonSize       = new Size(TwUtil.GetDPIScaledValue(180), TwUtil.GetDPIScaledValue(150));
		private readonly int TopMargin = TwUtil.GetDPIScaledValue(10);
		/// <summary>
		/// Placeholder thumbnail, built once in the constructor, that each new file or PDF tile
		/// shows until its background load replaces it.
		/// </summary>
		private readonly Image MissingImage;

		private string AddButtonText                      = "Load image files";
		/// <summary>
		/// Three filter entries, the first listing every supported extension. Chosen names are
		/// later split only by whether they end in .pdf, not by which entry was active.
		/// </summary>
		private readonly string OpenFileFilter            = "All supported files | *.bmp; *.gif; *.jpg; *.jpeg; *.jpe; *.jfif; *.png; *.tiff; *.pdf|Document files (*.pdf) | *.pdf|Image files (*.bmp, *.gif, *.jpg, *.jpeg, *.jpe, *.jfif, *.png, *.tiff) | *.bmp; *.gif; *.jpg; *.jpeg; *.jpe; *.jfif; *.png; *.tiff";
		private TwButton selectAllButton                  = new TwButton();
		private TwButton deselectAllButton                = new TwButton();
		private TwButton deleteSelectedButton             = new TwButton();
		private TwButton deleteAllButton                  = new TwButton();
		private TwDevider deviderFirst                    = new TwDevider();
		private TwDevider deviderSecond                   = new TwDevider();
		/// <summary>
		/// Footer buttons in left-to-right order; UpdateFooterButtonsSizeLoc positions them by
		/// index, so the order used in CreateFooterButtons decides the layout.
		/// </summary>
		private List<TwButton> menuButtons                = new List<TwButton> (); 
		private TwPanel imagesPanel                       = new TwPanel();
		/// <summary>
		/// Used for counting, rendering and describing PDF pages, so it must be set before a PDF is
		/// added or a PDF tile is transformed.
		/// </summary>
		public  IPdfPrint IPdfPrint                       = null;
		private Font AddButtonFont;
		private PictureBox addImageButton                 = null;
		/// <summary>
		/// Incremented as each tile is added and recomputed from the panel by UpdateImageOrder
		/// after deletions.
		/// </summary>
		private int imageCount                            = 0;
		/// <summary>
		/// Only ever increases, so a deleted tile's name is never reused and a leftover dictionary
		/// or selection entry cannot match a new tile.
		/// </summary>
		private int nextImageId                           = 0;
		private bool imageButtonVisible                   = true;
		private List<string> selectedImages                  = new List<string> ();
		/// <summary>
		/// Tile name to file path, or to "path_PageN" with a zero-based page index for PDF pages. A
		/// tile sits in this map or in imageOriginals, and moves to the latter on its first
		/// transform.
		/// </summary>
		private Dictionary<string, string> imageFiles        = new Dictionary<string, string> ();
		private Dictionary<string, Bitmap> imageOriginals    = new Dictionary<string, Bitmap> ();
		public  bool EnableImageTransformMenu                = false;
		/// <summary>
		/// Shared by every tile. It is built only after the handle exists, so tiles created earlier
		/// keep a null menu.
		/// </summary>
		private ContextMenu TransformImageContextMenu = null;	
		public  string SelectedTextKeyword                = "Selected";
		
		public TwImagePageView () {
			
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint,
			 true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			DoubleBuffered = true;	
			
			MissingImage = TwUtil.ResizeImageWithAspect(TALBEVANResources.NoImage,ButtonSize.Width,ButtonSize.Height);
			AddButtonFont =  new Font(TwStyle.GetFontFamily(),7);			
			// Default PDF rendering resolution, passed as both the horizontal and the vertical
			// value.
			PDFResolution = 150; 

			// The add tile is not created here but in OnHandleCreated.
			CreateImagesPanel ();
			CreateFooterButtons ();
		}

		public int PDFResolution { get; set; }
		
		public string AddDocumentButtonText {
			get {
				return AddButtonText;
			}
			set {
				AddButtonText = value;
				// Before the handle exists the add tile is null; CreateAddImageButton reads
				// AddButtonText when it builds the tile, so the value still applies.
				if (addImageButton != null) {
					addImageButton.Text = AddButtonText;
				}
			}
		}

		public event EventHandler<ImagesEventArgs> OnAddSelected {
			add { addSelectedDelegates.AddHandler(addSelectedKey, value); }
			remove { addSelectedDelegates.RemoveHandler(addSelectedKey, value); }
		}

		public event EventHandler<ImageCountEventArgs> OnImageCountChanged {
			add { imageCountDelegates.AddHandler(imageCountKey, value); }
			remove { imageCountDelegates.RemoveHandler(imageCountKey, value); }
		}
		
		public void HideAddImageButton () {
			// Disposing also takes the tile out of imagesPanel, and the null field makes layout
			// code skip it. Only CreateAddImageButton, run from OnHandleCreated, builds a new one.
			if (addImageButton != null) {
				addImageButton.Dispose ();
				addImageButton = null;
			}
		}
		
		[Category ("Style")]
		[Description ("")]
		[Browsable (true)]
		public bool ImageButtonVisible {
			set {
				// Setting true after hiding does not bring the tile back; it only stops
				// CreateAddImageButton from hiding the next tile it builds.
				imageButtonVisible = value;
				if (!imageButtonVisible) {
					HideAddImageButton ();
				}
			}
			get {
				return imageButtonVisible;
			}
		}
		
		public int ImageCount {
			private set {}
			get {
				return imageCount;
			}
		}
		
		protected override void OnLocationChanged (EventArgs e) {
			base.OnLocationChanged(e);
			// Keeps a view docked to fill anchored at its parent's origin whenever its location
			// changes.
			if (Dock == DockStyle.Fill) {
				Location = new Point(0, 0);
			}
		}

		protected override void OnDockChanged (EventArgs e) {
			base.OnDockChanged (e);
			if (Dock == DockStyle.Fill) {
				Location = new Point(0, 0);
			}
		}
		
		private void InitializeImageTransformMenu () {
			// Does nothing unless EnableImageTransformMenu was set before the handle was created;
			// the menu is built once and reused for every tile.
			if (EnableImageTransformMenu) {
				if (TransformImageContextMenu == null) {
					TransformImageContextMenu = new ContextMenu();
					
					MenuItem rotateLeft = TransformImageContextMenu.MenuItems.Add("Rotate Left");
					MenuItem rotateRight = TransformImageContextMenu.MenuItems.Add("Rotate Right");
					MenuItem mirrorHorz = TransformImageContextMenu.MenuItems.Add("Mirror Horizontal");
					MenuItem mirrorVert = TransformImageContextMenu.MenuItems.Add("Mirror Vertical");
					MenuItem delete = TransformImageContextMenu.MenuItems.Add("Delete");
					
					rotateLeft.Click += RotateLeftItem_Click;
					rotateRight.Click += RotateRightItem_Click;
					mirrorHorz.Click += MirrorHorizontalItem_Click;
					mirrorVert.Click += MirrorVerticalItem_Click;
					delete.Click += DeleteItem_Click;
				}
			}
		}
		
		private void DeleteItem_Click(object sender, EventArgs e) {
			// The menu reports the tile it was opened on through SourceControl.
			PictureBox imageBox = (PictureBox)((MenuItem)sender).GetContextMenu().SourceControl;
			int oldImageCount = imagesPanel.Controls.Count;
			// Walks backwards so RemoveAt does not shift controls still to be checked; the name is
			// also dropped from both maps and the selection so no stale key remains.
			for (int i = imagesPanel.Controls.Count - 1; i >= 0; i--) {
				if (imagesPanel.Controls[i].Name.Equals(imageBox.Name)) {
					if (imageFiles.ContainsKey(imagesPanel.Controls[i].Name)) {
						imageFiles.Remove(imagesPanel.Controls[i].Name);
					}
					
					if (imageOriginals.ContainsKey(imagesPanel.Controls[i].Name)) {
						imageOriginals.Remove(imagesPanel.Controls[i].Name);
					}
					
					if (selectedImages.Contains(imagesPanel.Controls[i].Name)) {
						selectedImages.Remove(imagesPanel.Controls[i].Name);
					}

					imagesPanel.Controls.RemoveAt(i);
				}
			}
			
			// UpdateImageOrder recounts imageCount from the remaining tiles, so it must run before
			// RaiseItemCountChanged for the event to carry the new count.
			UpdateImageOrder();
			SetSelectedStatusText();
			MarkSelectedImages();
			Invalidate();
			
			if (oldImageCount != imagesPanel.Controls.Count) {
				RaiseItemCountChanged();
			}
		}
		
		private Bitmap GetOriginal(PictureBox imageBox) {
			// File and PDF tiles hold no bitmap: the first transform loads it and keeps the tile as
			// an in-memory image from then on, so "Add selected" passes on what the tile shows.
			string file;
			if (imageFiles.TryGetValue(imageBox.Name, out file)) {
				// For "scan.pdf_Page0", group 1 is "scan.pdf" and group 2 is "0"; adding one gives
				// page 1, the same conversion ExtractPageFromPDF uses.
				Match match = Regex.Match(file, @"(.+\.pdf)_Page(\d+)", RegexOptions.IgnoreCase);
				Bitmap original;
				if (match.Success) {
					original = IPdfPrint.GetBitmapFromPdfPage(match.Groups[1].Value, int.Parse(match.Groups[2].Value) + 1, PDFResolution, PDFResolution);
				} else {
					// The pixels are copied into a new Bitmap so the using block can release the
					// loaded image and its file while the copy stays usable.
					using (Image image = Image.FromFile(file)) { original = new Bitmap(image); }
				}
				imageFiles.Remove(imageBox.Name);
				imageOriginals.Add(imageBox.Name, original);
			}
			// For a tile already moved to imageOriginals this is a plain lookup with no reload.
			return imageOriginals[imageBox.Name];
		}
		
		private void MirrorVerticalItem_Click(object sender, EventArgs e) {
			PictureBox imageBox = (PictureBox)((MenuItem)sender).GetContextMenu().SourceControl;
			// Rotate180FlipX is the same as flipping about the horizontal axis, so the picture
			// turns upside down; RotateFlip changes the stored bitmap in place.
			GetOriginal(imageBox).RotateFlip(RotateFlipType.Rotate180FlipX);
			
			// This second GetOriginal call finds the entry already in imageOriginals and returns
			// the same object, so the thumbnail shows the flip.
			Image scaledImage = TwUtil.ResizeImageWithAspect(GetOriginal(imageBox), ButtonSize.Width, ButtonSize.Height);
			imageBox.BackgroundImage = scaledImage;
		}
		
		private void MirrorHorizontalItem_Click(object sender, EventArgs e) {
			PictureBox imageBox = (PictureBox)((MenuItem)sender).GetContextMenu().SourceControl;
			// RotateNoneFlipX swaps left and right in the stored bitmap.
			GetOriginal(imageBox).RotateFlip(RotateFlipType.RotateNoneFlipX);
			
			Image scaledImage = TwUtil.ResizeImageWithAspect(GetOriginal(imageBox), ButtonSize.Width, ButtonSize.Height);
			imageBox.BackgroundImage = scaledImage;
		}
		
		private void RotateRightItem_Click(object sender, EventArgs e) {
			PictureBox imageBox = (PictureBox)((MenuItem)sender).GetContextMenu().SourceControl;
			// Rotates by 90, the opposite sign of RotateLeftItem_Click; the thumbnail is then
			// rebuilt from the stored bitmap.
			TwUtil.RotateBitmap(GetOriginal(imageBox), 90);
			
			Image scaledImage = TwUtil.ResizeImageWithAspect(GetOriginal(imageBox), ButtonSize.Width, ButtonSize.Height);
			imageBox.BackgroundImage = scaledImage;
		}
		
		private void RotateLeftItem_Click(object sender, EventArgs e) {
			PictureBox imageBox = (PictureBox)((MenuItem)sender).GetContextMenu().SourceControl;
			TwUtil.RotateBitmap(GetOriginal(imageBox), -90);
			
			Image scaledImage = TwUtil.ResizeImageWithAspect(GetOriginal(imageBox), ButtonSize.Width, ButtonSize.Height);
			imageBox.BackgroundImage = scaledImage;
		}

		protected override void OnHandleCreated (EventArgs e) {
			base.OnHandleCreated (e);
			// The menu has to exist before tiles are created for them to receive it.
			CreateAddImageButton ();
			InitializeImageTransformMenu ();
		}
		
		/// <summary>
		/// Only tiles held as bitmaps in imageOriginals are returned, as the stored objects
		/// themselves; tiles still backed by a file or PDF page are not part of the list.
		/// </summary>
		public List<TwImage> GetAllImages () {
			List<TwImage> list = new List<TwImage> ();
			
			foreach (Bitmap image in imageOriginals.Values) {
				list.Add(new TwImage(image, null, "", 0));
			}
			
			return list;
		}
		
		private void CreateFooterButtons () {
			// The base view's footer button becomes "Add selected"; double-clicking a tile
			// triggers the same click.
			customFooterButton.Text        = "Add selected";
			customFooterButton.Click      += AddSelectedButton_Click;
			
			selectAllButton.Name 		   ="selectAllButton";
			selectAllButton.Size 		   = BottomButtonSize;
			selectAllButton.Text 		   ="Select all";
			selectAllButton.ConfirmButtonStyle = false;
			selectAllButton.Click 		  += SelectAllButton_Click;
			
			deselectAllButton.Name 		   = "deselectAllButton";
			deselectAllButton.Size         = BottomButtonSize;
			deselectAllButton.Text 		   = "Deselect all";
			deselectAllButton.ConfirmButtonStyle = false;
			deselectAllButton.Click 	  += DeselectAllButton_Click;
			
			deviderFirst.Orientation       = TALBEVANOrientation.Vertical;
			deviderFirst.BackColor         = Color.Silver;
			deviderFirst.Thickness 		   = 1;
			deviderFirst.Length    		   = 32;

			deleteSelectedButton.Name	   = "deleteSelectedButton";
			deleteSelectedButton.Size 	   = BottomButtonSize;
			deleteSelectedButton.Text	   = "Delete selected";
			deleteSelectedButton.TextAlign = ContentAlignment.MiddleCenter;
			deleteSelectedButton.ConfirmButtonStyle = false;
			deleteSelectedButton.Click 	  += DeleteSelectedButton_Click;
			
			deleteAllButton.Name 		   = "deleteAllButton";
			deleteAllButton.Size 		   = BottomButtonSize;
			deleteAllButton.Text 		   = "Delete all";
			deleteAllButton.ConfirmButtonStyle = false;
			deleteAllButton.Click 		  += DeleteAllButton_Click;
			
			deviderSecond.Orientation      = TALBEVANOrientation.Vertical;
			deviderSecond.BackColor        = Color.Silver;
			deviderSecond.Thickness 	   = 1;
			deviderSecond.Length   		   = 32;

			GetFooterPanel ().Controls.Add(selectAllButton);
			GetFooterPanel ().Controls.Add(deselectAllButton);
			GetFooterPanel ().Controls.Add(deleteSelectedButton);
			GetFooterPanel ().Controls.Add(deleteAllButton);
			GetFooterPanel ().Controls.Add(deviderFirst);
			GetFooterPanel ().Controls.Add(deviderSecond);
			
			menuButtons.Add (selectAllButton);
			menuButtons.Add (deselectAllButton);
			menuButtons.Add (deleteSelectedButton);
			menuButtons.Add (deleteAllButton);
		}

		/// <summary>
		/// File-backed tiles go into the list first and bitmap tiles after them, so the list is
		/// grouped by storage kind rather than tile position. An empty selection still raises the
		/// event with an empty list.
		/// </summary>
		private void AddSelectedButton_Click (object sender, EventArgs e) {
			List<IImageInfo> list = new List<IImageInfo> ();
			
			foreach (string key in imageFiles.Keys) {
				if (selectedImages.Contains(key)) {
					AddSelectedImageToList(list, imageFiles[key]);
				}
			}
			
			foreach (string key in imageOriginals.Keys) {
				if (selectedImages.Contains(key)) {
					BitmapImageInfo imInfo = new BitmapImageInfo();
					imInfo.Bmp = imageOriginals[key];
					list.Add(imInfo);
				}
			}
			RaiseAddSelectedEvent(list);
		}

		private void AddSelectedImageToList(List<IImageInfo> list, string filePath) {
			// A stored "path_PageN" yields a PdfImageInfo for page N+1; for example,
			// "scan.pdf_Page2" becomes page 3 of scan.pdf at PDFResolution.
			string regex = @"(.+\.pdf)_Page(\d+)"; 
			Match match = Regex.Match(filePath, regex, RegexOptions.IgnoreCase);
			if (match.Success){
				PdfImageInfo pdfImInfo = new PdfImageInfo(IPdfPrint);
				pdfImInfo.FilePath = match.Groups[1].Value;
				pdfImInfo.PageNum = int.Parse(match.Groups[2].Value)+1;
				pdfImInfo.PDFResolution = PDFResolution;
				list.Add(pdfImInfo);
			} else if (!filePath.ToLower().EndsWith(".pdf")) {
				FileImageInfo imInfo = new FileImageInfo();
				imInfo.FilePath = filePath;
				list.Add(imInfo);
			}
		}

		private void RaiseAddSelectedEvent(List<IImageInfo> list) {
			ImagesEventArgs e = new ImagesEventArgs(list);
			// Handlers are kept in an EventHandlerList under a static key and are invoked with a
			// null sender.
			EventHandler<ImagesEventArgs> handler = (EventHandler<ImagesEventArgs>) addSelectedDelegates[addSelectedKey];
			if (handler != null) {
				handler(null, e);	
			}
		}

		private void DeleteAllButton_Click (object sender, EventArgs e) {
			DeleteAll ();
		}

		private void DeleteSelectedButton_Click (object sender, EventArgs e) {
			DeleteSelected ();
		}

		private void DeselectAllButton_Click (object sender, EventArgs e) {
			DeselectAll ();
		}

		private void SelectAllButton_Click (object sender, EventArgs e) {
			SelectAll ();
		}

		protected override void OnResize (EventArgs e) {
			base.OnResize (e);
			// The footer and the panel are sized first because UpdateImageOrder derives the tiles
			// per row from the new Width.
			UpdateFooterButtonsSizeLoc ();
			UpdateImagePanelSizeLoc ();
			UpdateImageOrder();
		}

		private void DeleteSelected () {
			int oldImageCount = imagesPanel.Controls.Count;
			for (int i = imagesPanel.Controls.Count - 1; i >= 0; i--) {
				// Only tiles are considered, never the add tile; walking backwards keeps RemoveAt
				// from skipping controls.
				if (imagesPanel.Controls[i].Name.StartsWith("imageID_") && selectedImages.Contains(imagesPanel.Controls[i].Name)) {
					if (imageFiles.ContainsKey(imagesPanel.Controls[i].Name)) {
						imageFiles.Remove(imagesPanel.Controls[i].Name);
					}
					
					if (imageOriginals.ContainsKey(imagesPanel.Controls[i].Name)) {
						imageOriginals.Remove(imagesPanel.Controls[i].Name);
					}
					
					selectedImages.Remove(imagesPanel.Controls[i].Name);
					
					imagesPanel.Controls.RemoveAt(i);
				}
			}
			
			UpdateImageOrder();
			SetSelectedStatusText();
			MarkSelectedImages();
			Invalidate();
			
			// As in DeleteItem_Click, UpdateImageOrder has already recounted imageCount for the
			// event.
			if (oldImageCount != imagesPanel.Controls.Count) {
				RaiseItemCountChanged();
			}
		}

		private void DeleteAll () {
			bool eventRaised = false;
			
			for (int i = imagesPanel.Controls.Count - 1; i >= 0; i--) {
				// Removes every tile but leaves the add tile in the panel.
				if (imagesPanel.Controls[i].Name.StartsWith("imageID_")) {
					imagesPanel.Controls.RemoveAt(i);
					eventRaised = true;
				}
			}
			
			// Both maps are cleared outright because every tile they keyed is gone.
			imageOriginals.Clear();
			imageFiles.Clear();

			MarkSelectedImages();
			// DeselectAll empties the selection and refreshes the status. UpdateImageOrder then
			// recounts to zero and moves the add tile to the first cell before the event reports
			// the count.
			DeselectAll();
			UpdateImageOrder();
			
			if (eventRaised) {
				RaiseItemCountChanged();
			}
			
		}

		private void DeselectAll () {
			selectedImages.Clear();
			
			MarkSelectedImages();
			SetSelectedStatusText();
			Invalidate();
		}
		
		private void SelectAll() {
			selectedImages.Clear();
			// Rebuilds the selection from the tiles in panel order, so each name appears once even
			// if it was already chosen.
			foreach (Control control in imagesPanel.Controls) {
				if (control.Name.StartsWith("imageID_")) {
					selectedImages.Add(control.Name);
				}
			}
			
			MarkSelectedImages();
			SetSelectedStatusText();
			Invalidate();
		}

		protected override int GetFooterMinimumVisibleWidth () {
			return 750;
		}

		private void UpdateFooterButtonsSizeLoc () {
			int migration = 0;
			
			// With values left unscaled and 120-wide buttons, the x positions are 20, 160, 320 and
			// 460. The first divider lands at 300, between "Deselect all" and "Delete selected",
			// and the second lands at 600, after "Delete all".
			for (int i = 0; i < menuButtons.Count; i++) {
				if (i == 2) {
					migration += TwUtil.GetDPIScaledValue(40);
					menuButtons[i].Location = new Point(menuButtons [i].Width * i + migration, TwUtil.GetDPIScaledValue(15));
					deviderFirst.Location = new Point(menuButtons [i-1].Location.X + menuButtons [i-1].Width + TwUtil.GetDPIScaledValue(20), TwUtil.GetDPIScaledValue(15));
				} else if (i == 3) {
					migration += TwUtil.GetDPIScaledValue(20);
					menuButtons[i].Location = new Point(menuButtons [i].Width * i + migration, TwUtil.GetDPIScaledValue(15));
					deviderSecond.Location = new Point(menuButtons [i].Location.X + menuButtons [i].Width + TwUtil.GetDPIScaledValue(20), TwUtil.GetDPIScaledValue(15));
				} else {
					migration += TwUtil.GetDPIScaledValue(20);
					menuButtons[i].Location = new Point(menuButtons [i].Width * i + migration, TwUtil.GetDPIScaledValue(15));
				}	
			}
		}

		private void UpdateImagePanelSizeLoc () {
			int bottomMargin = 0;
			
			if (GetFooterPanel ().Visible) {
				// Reserves room for the footer. With scaling that leaves values unchanged,
				// TopMargin 10 gives 80, so the panel height is Height minus the header minus 80.
				bottomMargin = 70 + TopMargin;
			}
			
			imagesPanel.Size = new Size(Width, Height - GetHeaderHeight () - TwUtil.GetDPIScaledValue (bottomMargin));
			imagesPanel.Location = new Point(0, GetHeaderHeight ());
		}

		private void CreateImagesPanel () {
			// AutoScroll lets rows beyond the visible height be scrolled; clicking empty panel
			// space clears the selection.
			imagesPanel.AutoScroll = true;
			imagesPanel.Click     += ImagesPanel_Click;
			Controls.Add (imagesPanel);
		}
		
		private void ImagesPanel_Click (object sender, EventArgs e) {
			DeselectAll ();
		}

		private void CreateAddImageButton () {
			addImageButton                       = new PictureBox();
			addImageButton.Name                  = "addImageButton";
			addImageButton.Text                  = AddButtonText;
			addImageButton.Size                  = ButtonSize;
			// Starts in the first cell; UpdateImageOrder later moves it to the cell after the last
			// tile.
			addImageButton.Location              = ButtonOffset;
			
			addImageButton.BorderStyle           = BorderStyle.None;
			addImageButton.BackColor             = Color.White;
			addImageButton.BackgroundImage       = TALBEVANResources.ImageZoomIn;
			addImageButton.BackgroundImageLayout = ImageLayout.Center;
			addImageButton.Paint                += AddButtonBox_Paint;
			addImageButton.MouseEnter           += AddButtonBox_MouseEnter;
			addImageButton.MouseLeave           += AddButtonBox_MouseLeave;
			addImageButton.Click                += AddButtonBox_Click;
			imagesPanel.Controls.Add             (addImageButton);
			
			// The tile is built even when hidden and then disposed at once, leaving the field
			// null.
			if (!imageButtonVisible) {
				HideAddImageButton ();
			}
		}

		private void AddButtonBox_Click (object sender, EventArgs e) {
			OpenFileDialog ofd   = new OpenFileDialog();
			ofd.Multiselect      = true;
			ofd.Filter           = OpenFileFilter;
			
			if (ofd.ShowDialog () == DialogResult.OK) {
				// Sizes the panel for the current footer state before the tiles are added and laid
				// out.
				UpdateImagePanelSizeLoc ();
				// PDF placeholders get laid out only by the UpdateImageOrder inside
				// AddImageDocuments, which runs even when no image file was chosen.
				AddPDFs (GetPDFFiles (ofd.FileNames));
				AddImageDocuments (GetImageFiles (ofd.FileNames));
			}
		}

		private void AddImageDocuments (string[] files) {
			foreach (string file in files) {
				AddImagePlaceHolder (file);
			}
			UpdateImageOrder ();
			
			// One background thread loads every image of this batch; the placeholders it looks up
			// already exist because they were added above.
			Thread thread = new Thread(new ParameterizedThreadStart(AddImage));
			thread.Start(files);
		}

		private void AddPDFs (string[] files) {
			// An exception from one PDF stops the remaining PDFs of the batch and is shown in a
			// message box.
			try {
				foreach (string file in files) {
					AddPDF (file);
				}			
			} catch (Exception ex) {
				TwMessageBox.Show("AddPDFs: " + ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		private void AddPDF (string file) {
			// Page counting and placeholders run on the calling thread; only page rendering runs
			// on the new thread.
			AddPDFPagePlaceHolders (file);
			Thread thread = new Thread(new ParameterizedThreadStart(AddPDFImage));
			thread.Start(file);
		}

		private void AddPDFPagePlaceHolders (string file) {
			int numOfPages = IPdfPrint.GetNumberOfPages (file);
			for (int i = 0; i < numOfPages; i++) {
				// One placeholder per page, stored as "file_Page0", "file_Page1" and so on, with
				// zero-based indices.
				AddImagePlaceHolder (file + "_Page" + i);
			}
		}

		private string[] GetImageFiles (string[] fileNames) {
			List<string> list = new List<string> ();
			foreach (string name in fileNames) {
				// Trimmed, case-insensitive test; GetPDFFiles uses the same test negated, so each
				// name lands in exactly one of the two lists.
				if (!name.Trim().ToLower().EndsWith(".pdf")) {
					list.Add(name);
				}
			}
			return list.ToArray();
		}

		private string[] GetPDFFiles (string[] fileNames) {
			List<string> list = new List<string> ();
			foreach (string name in fileNames) {
				if (name.Trim().ToLower().EndsWith(".pdf")) {
					list.Add(name);
				}
			}
			return list.ToArray();
		}

		private void AddPDFImage (object file) {
			// Waits a second, then renders only pages whose "file_PageN" value is still stored, so
			// pages deleted or already transformed meanwhile are skipped. A failure stops the
			// remaining pages of this PDF and is only written to the console.
			Thread.Sleep (1000);
			
			int numOfPages = IPdfPrint.GetNumberOfPages ((string)file);
			
			try {
				for (int i = 0; i < numOfPages; i++) {
					string filePageName = (string)file + "_Page" + i;
					if (imageFiles.ContainsValue(filePageName)) {
						ExtractPageFromPDF ((string)file, i, filePageName);	
					}
				}
			} catch (Exception ex) {
				Console.WriteLine("Could not extract page: " + ex.Message);
			}
		}

		private void ExtractPageFromPDF (string file, int pageNum, string filePageName) {
			int resolution = PDFResolution;
			// pageNum is zero-based here, and the +1 matches the conversion in GetOriginal and
			// AddSelectedImageToList.
			Bitmap image   = IPdfPrint.GetBitmapFromPdfPage (file, pageNum+1, resolution, resolution);

			image = DrawBorder(image,3);
			
			Image thumbnailImage = TwUtil.ResizeImageWithAspect(image,ButtonSize.Width,ButtonSize.Height);
			// FindImageControl maps the stored value back to the tile name, and UpdateControlImage
			// passes the update to the UI thread.
			UpdateControlImage (FindImageControl(filePageName), thumbnailImage);
			image.Dispose ();
		}

		private string FindImageControl (string filePageName) {
			
			// The keys are copied and each is read with TryGetValue, since the UI thread may add
			// or remove entries while a worker thread runs this. Returns the first match, or an
			// empty string when no tile holds the value.
			foreach (string key in new List<string>(imageFiles.Keys)) {
				string value;
				if (imageFiles.TryGetValue(key, out value) && value.Equals(filePageName)) {
					return key;
				}
			}
			
			return "";
		}

		private Bitmap DrawBorder(Bitmap pageImage, int borderSize) {
			// A 1000x1400 page with border 3 gives a 1006x1406 canvas filled black, with the page
			// drawn into a 994x1394 rectangle at (3,3).
			int newWidth = pageImage.Width + (borderSize*2);
			int newHeight = pageImage.Height + (borderSize*2);
			
			Image newPageImage = new Bitmap(newWidth, newHeight);
			
			using (Graphics graph = Graphics.FromImage(newPageImage)) {
				graph.SmoothingMode = SmoothingMode.AntiAlias;
				using (Brush brush = new SolidBrush(Color.Black)) {
					graph.FillRectangle(brush, 0, 0, newWidth, newHeight);
				}
				graph.DrawImage(pageImage, new Rectangle(borderSize, borderSize , pageImage.Width - (2*borderSize), pageImage.Height - (2*borderSize)));
			}
			
			GC.Collect();
			
			return (Bitmap)newPageImage;
		}
		
		private void AddImage (object files) {			
			foreach (string file in (string[])files) {
				// Every tile whose stored path equals the file is refreshed, including tiles from
				// an earlier load of the same path. A file that fails to load keeps its
				// placeholder, and the error goes only to the console.
				foreach (string key in new List<string>(imageFiles.Keys)) {
					string value;
					if (imageFiles.TryGetValue(key, out value) && value.Equals(file)) {
						try {
							using (Image image = Image.FromFile(file)) {
								Image thumbnailImage = TwUtil.ResizeImageWithAspect(image,ButtonSize.Width,ButtonSize.Height);
								UpdateControlImage (key, thumbnailImage);
							}
						} catch (Exception ex) {
							Console.WriteLine("Could not load image: " + ex.Message);
						}
					}
				}
			}
		}

		/// <summary>
		/// The given bitmap object itself is stored as the tile's original, so later mirror and
		/// rotate commands change the caller's bitmap. The tile is laid out at once, with no
		/// background load.
		/// </summary>
		public void AddImage(Bitmap image) {
			UpdateImagePanelSizeLoc ();
			Image thumbnailImage = TwUtil.ResizeImageWithAspect(image,ButtonSize.Width,ButtonSize.Height);
			AddImageButton(image, thumbnailImage);
			UpdateImageOrder ();
		}
		
		private void UpdateControlImage (string controlName, Image thumbnailImage) {
			
			// A tile deleted while its thumbnail was loading is no longer in the panel, so the
			// update is dropped.
			if (!imagesPanel.Controls.ContainsKey(controlName)) {
				return;
			}
			
			var imageBox = (PictureBox) imagesPanel.Controls[controlName];
			
			// Worker threads reach this from AddImage and ExtractPageFromPDF; Invoke runs the
			// assignment on the thread that owns the tile.
			if (imageBox != null && imageBox.InvokeRequired) {
				imageBox.Invoke(new MethodInvoker( delegate { imageBox.BackgroundImage = thumbnailImage; }));
			} else if (imageBox != null) {
				imageBox.BackgroundImage = thumbnailImage;
			}
		}
		
		private void AddImagePlaceHolder (string file) {
			AddImageButton (file, MissingImage);
		}

		private string AddImageButton (Image thumbnailImage) {
			PictureBox imageBox            = new PictureBox ();
			imageBox.Name                  = "imageID_" + nextImageId;
			imageBox.Size                  = ButtonSize;
			imageBox.BorderStyle           = BorderStyle.None;
			imageBox.BackColor             = Color.White;
			imageBox.BackgroundImage       = thumbnailImage;
			imageBox.BackgroundImageLayout = ImageLayout.Center;
			imageBox.Click                += ImageBox_Click;
			imageBox.DoubleClick      	  += ImageBox_DoubleClick;
			imageBox.Paint                += ImageBox_Paint;
			// Null for tiles created before InitializeImageTransformMenu built the menu or when
			// the menu is disabled.
			imageBox.ContextMenu		   = TransformImageContextMenu;
			imagesPanel.Controls.Add       (imageBox);
			
			nextImageId++;
			// Bumped here so the event reports the new tile; UpdateImageOrder recomputes the count
			// from the panel later.
			imageCount++;
			RaiseItemCountChanged ();
			return imageBox.Name;
		}

		private void AddImageButton (string file, Image thumbnailImage) {
			String imageButtonName = AddImageButton (thumbnailImage);
			imageFiles.Add (imageButtonName, file);
		}
		
		private void AddImageButton (Image originalImage, Image thumbnailImage) {
			String imageButtonName = AddImageButton (thumbnailImage);
			imageOriginals.Add (imageButtonName, (Bitmap)originalImage);
		}

		private void ImageBox_Paint (object sender, PaintEventArgs e) {
			
			Color highlightColor = TwStyle.GetControlHighlightColor();
			int borderSize = 0;
			  
			// Selected tiles get a 3-pixel highlight border on all four sides; other tiles get
			// width 0.
			if (selectedImages.Contains(((PictureBox) sender).Name)) {
				borderSize = 3;
			}
		   
			ControlPaint.DrawBorder(e.Graphics, ((PictureBox) sender).ClientRectangle, 
				highlightColor, borderSize, ButtonBorderStyle.Solid, 
				highlightColor, borderSize, ButtonBorderStyle.Solid,
				highlightColor, borderSize, ButtonBorderStyle.Solid, 
				highlightColor, borderSize, ButtonBorderStyle.Solid);

		}

		private void ImageBox_Click (object sender, EventArgs e) {
			if (((MouseEventArgs) e).Button == MouseButtons.Left) {
				// Only the left button changes the selection. This is an exact comparison: Ctrl
				// alone toggles the tile, while Ctrl with another modifier acts like a plain click
				// and selects just this tile.
				if (Control.ModifierKeys == Keys.Control) {
					if (selectedImages.Contains(((Control)sender).Name)) {
						selectedImages.Remove(((Control)sender).Name);
					} else {
						selectedImages.Add(((Control)sender).Name);
					}
				} else {
					selectedImages.Clear();
					selectedImages.Add(((Control)sender).Name);
				}
				MarkSelectedImages();
				SetSelectedStatusText();
				Invalidate();
			}
		}
		
		private void ImageBox_DoubleClick(object sender, EventArgs e) {
			selectedImages.Clear();
			selectedImages.Add(((Control)sender).Name);
			
			MarkSelectedImages();
			SetSelectedStatusText();
			Invalidate();
			
			// After selecting only this tile, clicks "Add selected", which raises OnAddSelected
			// for it.
			customFooterButton.PerformClick();
		}

		private void MarkSelectedImages () {
			// Invalidating each child reruns ImageBox_Paint, which takes the border from
			// selectedImages.
			foreach (Control control in imagesPanel.Controls) {
				control.Invalidate ();
			}
		}

		private int GetImagePerRow () {
			// For example, a width of 800 with 180-wide tiles and a 30 gap gives 800 / 210 = 3.
			// Below 210 this is 0, and UpdateImageOrder then puts each tile on its own row because
			// columnIndex 1 already reaches the limit.
			return Width / (ButtonSize.Width + TwUtil.GetDPIScaledValue(30));
		}

		private void UpdateImageOrder () {
			int rowIndex    = 0;
			int columnIndex = 0;
			int imagesPerRow = GetImagePerRow ();
			
			// Child locations in an AutoScroll panel are relative to the scrolled view, so
			// scrolling to the top first makes the positions set below absolute.
			imagesPanel.VerticalScroll.Value = 0;
			imageCount = 0;
			
			if (addImageButton != null) {
				addImageButton.Visible = false;    
			}
			
			foreach (Control control in imagesPanel.Controls) {
				// Tiles are placed in panel order on a grid with 15-pixel gaps; with unscaled
				// values, column 2 of row 1 gets x = 15 + 30 + 360 = 405 and y = TopMargin + 15 +
				// 150.
				if (control.Name.StartsWith("imageID")) {
					((PictureBox) control).Location = new Point(TwUtil.GetDPIScaledValue(15) + (TwUtil.GetDPIScaledValue(15) * columnIndex) + (columnIndex*ButtonSize.Width), TopMargin + (TwUtil.GetDPIScaledValue(15) * rowIndex) + (rowIndex*ButtonSize.Height));
					columnIndex++;
					
					imageCount++;
					if (columnIndex >= imagesPerRow) {
						rowIndex++;
						columnIndex = 0;
					}
				}
			}
			
			// rowIndex and columnIndex now name the cell after the last tile, which is where the
			// add tile goes.
			UpdateAddButtonLocation (rowIndex, columnIndex);
			SetSelectedStatusText ();
			Invalidate ();
			
			if (addImageButton != null) {
				addImageButton.Visible = true;
			}
		}
		
		private void RaiseItemCountChanged () {
			ImageCountEventArgs e = new ImageCountEventArgs(imageCount);
			EventHandler<ImageCountEventArgs> handler = (EventHandler<ImageCountEventArgs>) imageCountDelegates[imageCountKey];
			if (handler != null) {
				handler(null, e);	
			}
		}

		private void SetSelectedStatusText () {
			// For example, two chosen out of five tiles gives "Selected 2/5".
			StatusText = SelectedTextKeyword + " " + selectedImages.Count + "/" + imageCount;
		}
		
		private void UpdateAddButtonLocation (int imageRow, int imageColumn) {
			if (addImageButton != null) {
				// Same cell formula as the tiles in UpdateImageOrder, so the add tile fills the
				// next free slot.
				addImageButton.Location = new Point(TwUtil.GetDPIScaledValue(15) + (TwUtil.GetDPIScaledValue(15) * imageColumn) + (imageColumn*ButtonSize.Width), TopMargin + (TwUtil.GetDPIScaledValue(15) * imageRow) + (imageRow*ButtonSize.Height)); 
			}
		}

		private void AddButtonBox_MouseLeave (object sender, EventArgs e) {
			addImageButton.BackgroundImage = TALBEVANResources.ImageZoomIn;
		}
		
		private void AddButtonBox_MouseEnter (object sender, EventArgs e) {
			// Hover swaps the icon, and AddButtonBox_MouseLeave restores it.
			addImageButton.BackgroundImage = TALBEVANResources.AddImageButtonHover;
		}
		
		/// <summary>
		/// Static keys under which handlers are stored in the two EventHandlerList instances below.
		/// </summary>
		private static readonly object addSelectedKey = new object();
		private static readonly object imageCountKey  = new object();
		protected EventHandlerList addSelectedDelegates = new EventHandlerList ();
		protected EventHandlerList imageCountDelegates = new EventHandlerList ();
		private void AddButtonBox_Paint (object sender, PaintEventArgs e) {
			PictureBox addButtonBox = (PictureBox) sender;
			Graphics g = e.Graphics;
			
			g.SmoothingMode   = SmoothingMode.AntiAlias;
			
			// An alpha of 51 out of 255 makes the gray about 20 percent opaque; it colours both
			// the frame and the caption.
			Color backColor       = Color.FromArgb(51, 112, 112, 112);
			Brush borderBrush     = new SolidBrush(backColor);
			
			using (Pen pen        = new Pen(borderBrush, TwUtil.GetDPIScaledValue(1))) {
				// Width and height are reduced by one pen width so the right and bottom edges fall
				// inside the client area.
				g.DrawRectangle(pen, 0, 0, addButtonBox.Width - TwUtil.GetDPIScaledValue(1), addButtonBox.Height - TwUtil.GetDPIScaledValue(1));
			}

			borderBrush.Dispose();
			
			SizeF stringSize    = e.Graphics.MeasureString(addButtonBox.Text, AddButtonFont);
			// The caption strip starts 28 scaled pixels above the bottom and spans the full width;
			// WordEllipsis shortens text that does not fit.
			Rectangle textRect  = new Rectangle(0, addButtonBox.Height - TwUtil.GetDPIScaledValue(28), addButtonBox.Width, (int)stringSize.Height);
			
			TextRenderer.DrawText(e.Graphics, addButtonBox.Text, AddButtonFont, textRect, backColor, BackColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis);
		}
	}
}
