/*
 * Numbers the top-level MIME type categories, from Message as 0 to Video as 5.
 */
namespace Quavilor.Storage
{
	public enum MimeTypePrefix
	{
		Message = 0,
		Text = 1,
		Application = 2,
		Image = 3,
		Audio = 4,
		Video = 5
	}
}
