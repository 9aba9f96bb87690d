/*
 * Inserts a file as an inline shape into the document of a running Word window. Init attaches to
 * Word.Application and caches its Windows. AddShape picks the first window whose caption begins
 * windowName, adds an inline picture for image files or an inline OLE object otherwise, then
 * deletes one inline shape labelled with tempFileName. Finish releases the cached COM references.
 */
using Microsoft.Office.Interop.Word;
using Quavilor.Foundation.Diagnostics;
using System;
using System.Linq;

namespace Quavilor.Microsoft.Office
{
	public class WordShaper : OfficeShaperBase
	{
        /// <summary>
        /// Icon label that DeleteTempFile looks for on inline OLE shapes.
        /// </summary>
        private static readonly string tempFileName = "~ValnoRia.tmp";

        private object wordAsObject;
		private Application wordApp;
		private global::Microsoft.Office.Interop.Word.Windows wordWindows;
				
		public WordShaper()
		{
			LogManager.Instance.Write("(+)");
		}

		public override string ProgramID => "Word.Application";

		protected override void Init()
		{
			this.wordAsObject = System.Runtime.InteropServices.Marshal.GetActiveObject(this.ProgramID);
			this.wordApp = (Application)this.wordAsObject;
			this.wordWindows = this.wordApp.Windows;
		}

		protected override void AddShape(string filePath, string windowName)
		{
			foreach (Window wordWin in this.wordWindows)
			{
				var caption = wordWin.Caption;
				LogManager.Instance.Write("caption : " + caption + " | windowName : " + windowName);

				if (caption.Length <= windowName.Length && (
					windowName.Substring(0, caption.Length) == caption))
				{
					var document = wordWin.Document;
					// A matching window without a document ends the search, and later windows are
					// not tried.
					if (document == null) break;

					var inlineShapes = document.InlineShapes;

					if (this.GetShapeObjectType(filePath) == ShapeObjectType.Image)
					{
						this.AddImageShape(inlineShapes, filePath);
					}
					else
					{
						this.AddGeneralShape(inlineShapes, filePath);
					}

					DeleteTempFile(inlineShapes);

					break;
				}
			}
		}

		protected override void Finish()
		{
			this.ReleaseObject(this.wordWindows);
			this.ReleaseObject(this.wordApp);
			this.ReleaseObject(this.wordAsObject);
			this.wordWindows = null;
			this.wordApp = null;
			this.wordAsObject = null;
		}

		private void AddGeneralShape(InlineShapes inlineShapes, string filePath)
		{
			if (inlineShapes != null)
			{
				// Miss is passed for the omitted class type, and the file is given as the object's
				// source.
				inlineShapes.AddOLEObject(ref Miss, filePath);
			}
		}

		private void AddImageShape(InlineShapes inlineShapes, string filePath)
		{
			if (inlineShapes != null)
			{
				inlineShapes.AddPicture(filePath);
			}
		}

        private void DeleteTempFile(InlineShapes inlineShapes)
		{
			if (inlineShapes == null) return;
			if (inlineShapes.Count <= 0) return;
			
			foreach (InlineShape inlineShape in inlineShapes)
			{
				// Shapes without OLE data give null and are skipped, and only the first shape with
				// this label is deleted.
				if (inlineShape.OLEFormat?.IconLabel != tempFileName) continue;
				inlineShape.Delete();
				break;
			}
		}
	}
}
