namespace Quavilor.Microsoft.Office
{
	/// <summary>
	/// How a file is inserted, chosen by its extension in OfficeShaperBase.GetShapeObjectType.
	/// </summary>
	public enum ShapeObjectType
	{
		Image,
		Media,
		General
	}
}
