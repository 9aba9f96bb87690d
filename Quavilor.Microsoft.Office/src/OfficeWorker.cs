/*
 * Thin wrapper that holds one shaper, built through Create, and forwards each AddFile call to that
 * shaper's Add.
 */
namespace Quavilor.Microsoft.Office
{
	public class OfficeWorker
	{
		private IOfficeShaper Shaper { get; set; }

		public static OfficeWorker Create(IOfficeShaper shaper)
		{
			return new OfficeWorker(shaper);
		}

		private OfficeWorker(IOfficeShaper shaper)
		{
			this.Shaper = shaper;
		}
		
		public void AddFile(string filePath, string windowName)
		{
			this.Shaper.Add(filePath, windowName);
		}
	}
}
