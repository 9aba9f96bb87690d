namespace Quavilor.Microsoft.Office
{
	/// <summary>
	/// Inserts a file into the window of an office program that OfficeWorker hands it to.
	/// </summary>
	public interface IOfficeShaper
	{
		void Add(string filePath, string windowName);
	}
}
