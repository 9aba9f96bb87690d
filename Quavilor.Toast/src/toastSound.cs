/*
 * Holds a toast's sound source and its loop and silent flags.
 */
namespace Quavilor.Toast
{
    public class ToastSound
    {
        public string Source { get; set; }
        public bool IsLoop { get; set; }
        public bool IsSilent { get; set; }
    }
}
