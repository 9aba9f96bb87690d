/*
 * Inserts a file into the active sheet of a running Excel workbook. The base Add calls Init to
 * attach to Excel.Application and cache its Workbooks collection. It then calls AddShape, which
 * picks the first workbook whose name without extension begins windowName, and finally Finish,
 * which releases the three cached COM references. Image files become pictures placed at the active
 * cell, and every other type, media included, becomes an OLE object.
 */
using Microsoft.Office.Interop.Excel;
using Quavilor.Foundation.Diagnostics;
using Quavilor.Storage;
using System.Runtime.InteropServices;

namespace Quavilor.Microsoft.Office
{
	public class ExcelShaper : OfficeShaperBase
	{
		private object excelAsObject;
		private Application excelApp;
		private Workbooks excelWorkbooks;

		public ExcelShaper()
		{
			LogManager.Instance.Write("(+)");
		}

		public override string ProgramID => "Excel.Application";
		
		protected override void Init()
		{
			// Attaches to an Excel instance that is already running; if none is registered the
			// call throws, and Add logs the message.
			this.excelAsObject = Marshal.GetActiveObject(this.ProgramID);
			this.excelApp = (Application)this.excelAsObject;
			this.excelWorkbooks = this.excelApp.Workbooks;
		}

		protected override void AddShape(string filePath, string windowName)
		{
			foreach (Workbook workbook in this.excelWorkbooks)
			{
				var workbookName = FileManager.GetFileNameWithoutExtension(workbook.Name);

				// Prefix match: workbook Budget.xlsx gives Budget, which matches windowName Budget
				// - Excel; the length test keeps Substring in range.
				if (workbookName.Length <= windowName.Length && (
					windowName.Substring(0, workbookName.Length) == workbookName))
				{
					// Only the active sheet is used; an active chart sheet fails this cast, and
					// Add's handler logs the exception.
					Worksheet excelWorksheet = (Worksheet)workbook.ActiveSheet;

                    if (GetShapeObjectType(filePath) == ShapeObjectType.Image)
                    {
                        this.AddImageShape(excelWorksheet, filePath);
                    }
                    else
                    {
                        this.AddGeneralShape(excelWorksheet, filePath);
                    }

                    this.ReleaseObject(excelWorksheet);
					excelWorksheet = null;
					break;
				}
			}
		}

		protected override void Finish()
		{
			this.ReleaseObject(this.excelWorkbooks);
			this.ReleaseObject(this.excelApp);
			this.ReleaseObject(this.excelAsObject);
			this.excelWorkbooks = null;
			this.excelApp = null;
			this.excelAsObject = null;
		}

        private void AddGeneralShape(Worksheet excelWorksheet, string filePath)
        {
            if (excelWorksheet == null) return;
            if (excelWorksheet.Shapes == null) return;

            excelWorksheet.Shapes.AddOLEObject(this.Miss, filePath);
        }

        private void AddImageShape(Worksheet excelWorksheet, string filePath)
		{
			if (this.excelApp == null) return;
			if (excelWorksheet == null) return;
			if (excelWorksheet.Shapes == null) return;

			float imageWidth = 0;
			float imageHeight = 0;

			using (var imageFile = System.Drawing.Image.FromFile(filePath))
			{
				imageWidth = imageFile.Width;
				imageHeight = imageFile.Height;
			}

			// Places the picture at the active cell's top-left corner, not linked and saved with
			// the workbook, sized by the image's pixel width and height.
			excelWorksheet.Shapes.AddPicture(filePath, global::Microsoft.Office.Core.MsoTriState.msoFalse, global::Microsoft.Office.Core.MsoTriState.msoCTrue,
				this.excelApp.ActiveCell.Left, this.excelApp.ActiveCell.Top, imageWidth, imageHeight);
		}
	}
}
