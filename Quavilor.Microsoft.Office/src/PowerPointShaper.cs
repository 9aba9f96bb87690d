/*
 * Inserts a file into the slide shown in a running PowerPoint window. Init attaches to
 * PowerPoint.Application and caches its document windows. AddShape attaches again and picks the
 * first window whose caption begins windowName. On that window's current slide it inserts the file
 * as a picture, a media object or an OLE object, then deletes one embedded Package object.
 * Pictures are fitted to the slide by GetPictureRect after EXIF rotation is accounted for, and
 * Finish releases the cached COM references.
 */
using Microsoft.Office.Interop.PowerPoint;
using Quavilor.Foundation.Diagnostics;
using System;
using System.Drawing;
using System.Linq;

namespace Quavilor.Microsoft.Office
{
	public class PowerPointShaper : OfficeShaperBase
	{
		/// <summary>
		/// EXIF Orientation tag id, looked up among the image's property items.
		/// </summary>
		private const int EXIF_Orientation_ID_274 = 0x0112;
        /// <summary>
        /// ProgID of the embedded OLE object that DeleteTempFile removes.
        /// </summary>
        private const string PackageProgID = "Package";

        private object powerPointAsObject;
		private Application powerPointApp;
		private DocumentWindows powerPointDocWins;

		public override string ProgramID => "PowerPoint.Application";

		public PowerPointShaper()
		{
			LogManager.Instance.Write("(+)");
		}
		
		protected override void Init()
		{
			this.powerPointAsObject = System.Runtime.InteropServices.Marshal.GetActiveObject(this.ProgramID);
			this.powerPointApp = (Application)this.powerPointAsObject;
			this.powerPointDocWins = this.powerPointApp.Windows;
		}

		protected override void AddShape(string filePath, string windowName)
		{
			// Repeats Init's steps; the fields now hold these references, and these are what
			// Finish releases.
			powerPointAsObject = System.Runtime.InteropServices.Marshal.GetActiveObject(ProgramID);
			powerPointApp = (Application)powerPointAsObject;
			powerPointDocWins = powerPointApp.Windows;

			foreach (DocumentWindow powerPointDocWin in this.powerPointDocWins)
			{
				var caption = powerPointDocWin.Caption;
				LogManager.Instance.Write("caption : " + caption + " | windowName : " + windowName);

				// Caption Deck.pptx matches windowName Deck.pptx - PowerPoint; a caption longer
				// than windowName is skipped before Substring could throw.
				if (caption.Length <= windowName.Length && (
					windowName.Substring(0, caption.Length) == caption))
				{
					var slide = (Slide)powerPointDocWin.View.Slide;

					var shapeType = this.GetShapeObjectType(filePath);
					if (shapeType == ShapeObjectType.Image)
					{
						this.AddImageShape(powerPointDocWin, slide, filePath);
					}
                    else if (shapeType == ShapeObjectType.Media)
                    {
                        this.AddMediaShape(slide, filePath);
                    }
					else
					{
						this.AddGeneralShape(slide, filePath);
					}
                    
                    // Runs after every branch, image and media included, and before the slide is
                    // released.
                    DeleteTempFile(slide.Shapes);

					this.ReleaseObject(slide);
					slide = null;
					break;
				}
			}
		}

		protected override void Finish()
		{
			this.ReleaseObject(this.powerPointDocWins);
			this.ReleaseObject(this.powerPointApp);
			this.ReleaseObject(this.powerPointAsObject);
			this.powerPointDocWins = null;
			this.powerPointApp = null;
			this.powerPointAsObject = null;
		}

        private void AddGeneralShape(Slide slide, string filePath)
        {
            if (slide == null) return;
            if (slide.Shapes == null) return;

            // Position 0,0 with width and height -1, an empty class name, the file as source, not
            // shown as an icon.
            slide.Shapes.AddOLEObject(0, 0, -1, -1, "", filePath, global::Microsoft.Office.Core.MsoTriState.msoFalse, "");
        }
        

        private void AddImageShape(DocumentWindow powerPointDocWin, Slide slide, string filePath)
		{
            if (slide == null) return;
			if (powerPointDocWin == null) return;
            if (slide.Shapes == null) return;

            // Errors here are logged and swallowed, so AddShape still goes on to DeleteTempFile.
            try
            {
                var rect = GetPictureRect(filePath, powerPointDocWin.Presentation.PageSetup.SlideWidth,
                    powerPointDocWin.Presentation.PageSetup.SlideHeight);
                LogManager.Instance.Write($"x = {rect.Item1}, y = {rect.Item2}, width = {rect.Item3}, height = {rect.Item4}");

                // Not linked, saved with the presentation, at the rectangle from GetPictureRect.
                slide.Shapes.AddPicture(filePath, global::Microsoft.Office.Core.MsoTriState.msoFalse, global::Microsoft.Office.Core.MsoTriState.msoCTrue,
                    rect.Item1, rect.Item2, rect.Item3, rect.Item4);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write(ex.StackTrace);
                LogManager.Instance.Write(ex.Message);
            }
		}

        private void AddMediaShape(Slide slide, string filePath)
        {
            if (slide == null) return;
            if (slide.Shapes == null) return;

            slide.Shapes.AddMediaObject2(filePath);
        }

        private void DeleteTempFile(Shapes shapes)
        {
            // Shapes is 1-based; walking down from Count finds the highest-index match first, and
            // the loop stops after one deletion.
            for (int i = shapes.Count; i > 0; i--)
            {
                if (shapes[i] == null) continue;
                if (shapes[i].Type != global::Microsoft.Office.Core.MsoShapeType.msoEmbeddedOLEObject) continue;

                if (shapes[i].OLEFormat?.ProgID == PackageProgID)
                {
                    LogManager.Instance.Write("(+)");
                    shapes[i].Delete();
                    break;
                }
            }
        }

        /// <summary>
        /// Returns left, top, width and height in slide units. With a 960x540 slide, 400x300 stays
        /// 400x300 at 280,120, and 2000x500 scales by 0.48 to 960x240 at 0,150. Likewise 1000x2000
        /// scales by 0.27 to 270x540 at 345,0, while 1920x1080 falls through to fill 960x540 at
        /// 0,0.
        /// </summary>
        private (float,float,float,float) GetPictureRect(string filePath, float slideWidth, float slideHeight)
        {
            float imageWidth, imageHeight;
            (imageWidth, imageHeight) = GetSizeFromImageFile(filePath);

            float top = 0, left = 0;

            // Image가 지정된 Slide 크기보다 작을 경우 Image를 중앙에 위치하며 원본 크기를 유지함
            if (slideWidth > imageWidth && slideHeight > imageHeight)
            {
                left = (slideWidth - imageWidth) / 2;
                top = (slideHeight - imageHeight) / 2;
                return (left, top, imageWidth, imageHeight);
            }

            // Image 비율 유지를 위해 slideWidth와 slideHeight 중 적은 값으로 Image를 Resizing함
            float ratio = slideWidth / imageWidth;

            // Scaled to the slide width, the image is shorter than the slide, so it is centred
            // vertically.
            if (slideHeight > imageHeight * ratio)
            {
                left = 0;
                top = (slideHeight - imageHeight * ratio) / 2;
                imageWidth = slideWidth;
                imageHeight *= ratio;
                return (left, top, imageWidth, imageHeight);
            }

            // At width scale the image is too tall, so it is rescaled to the slide height, which
            // keeps its width within the slide, and centred horizontally.
            if (slideHeight < imageHeight * ratio)
            {
                ratio = slideHeight / imageHeight;
                left = (slideWidth - imageWidth * ratio) / 2;
                top = 0;
                imageWidth *= ratio;
                imageHeight = slideHeight;
                return (left, top, imageWidth, imageHeight);
            }

            // Reached only when scaling to the slide width gives exactly the slide height.
            imageWidth = slideWidth;
            imageHeight = slideHeight;
            return (left, top, imageWidth, imageHeight);
        }

        private (float, float) GetSizeFromImageFile(string filePath)
        {
            float imageWidth = 0;
            float imageHeight = 0;

            using (var imageFile = System.Drawing.Image.FromFile(filePath))
            {
                imageWidth = imageFile.Width;
                imageHeight = imageFile.Height;

                // EXIF orientations 5 to 8 are the 90-degree rotated ones, so the stored width and
                // height are swapped to the displayed size.
                if (IsPortraitImage(imageFile))
                {
                    imageWidth = imageFile.Height;
                    imageHeight = imageFile.Width;
                }
            }

            return (imageWidth, imageHeight);
        }

        private bool IsPortraitImage(Image image)
        {
            if (Enumerable.Contains(image.PropertyIdList, EXIF_Orientation_ID_274) == false)
                return false;

            // Reads the tag value's first two bytes as an unsigned 16-bit number with
            // BitConverter.
            return ExifOrientationValueIsPortrait(BitConverter.ToUInt16(image.GetPropertyItem(EXIF_Orientation_ID_274).Value, 0));
        }

        private bool ExifOrientationValueIsPortrait(int exifOrientationValue)
        {
            return exifOrientationValue == 5 || exifOrientationValue == 6 ||
                       exifOrientationValue == 7 || exifOrientationValue == 8;
        }
    }
}
