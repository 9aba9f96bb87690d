/*
 * Template shared by the Office shapers: Add runs Init and then AddShape, logs any exception's
 * message instead of rethrowing, and always runs Finish, so subclasses must release their COM
 * references there even after a failed Init.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.Storage;
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Quavilor.Microsoft.Office
{
	public abstract class OfficeShaperBase : IOfficeShaper
	{
		public abstract string ProgramID { get; }
		/// <summary>
		/// Type.Missing, passed for omitted optional COM arguments.
		/// </summary>
		protected Object Miss = Type.Missing;

		protected abstract void Init();
		protected abstract void AddShape(string filePath, string windowName);
		protected abstract void Finish();
		
		public void Add(string filePath, string windowName)
		{
			try
			{
				this.Init();
				this.AddShape(filePath, windowName);
			}
			catch (Exception ex)
			{
				LogManager.Instance.Write("Exception : " + ex.Message);
			}
			finally
			{
				this.Finish();
			}
		}

        public ShapeObjectType GetShapeObjectType(string filePath)
        {
            var extension = GetExtension(filePath);

            // Image is checked before media, and anything that is neither is General.
            if (MediaFile.IsImageFile(extension)) return ShapeObjectType.Image;
            if (MediaFile.IsVideoOrAudioFile(extension)) return ShapeObjectType.Media;

            return ShapeObjectType.General;
        }

        private string GetExtension(string filePath)
        {
            var extension = FileManager.GetExtensionWithoutDot(filePath);
            LogManager.Instance.Write("extension : " + extension);
            return extension;
        }

        protected void ReleaseObject(object obj)
		{
			try
			{
				// Drops every runtime reference to the COM object; failures such as a null
				// argument are swallowed, and a full garbage collection is forced after each call.
				Marshal.FinalReleaseComObject(obj);
				obj = null;
			}
			catch (Exception)
			{
				obj = null;
			}
			finally
			{
				GC.Collect();
			}
		}
	}
}
