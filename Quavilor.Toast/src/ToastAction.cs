/*
 * Holds one toast button's label, arguments, activation type, optional image URI and hinted input
 * id.
 */
namespace Quavilor.Toast
{
    public class ToastAction
    {
        public string Content { get; set; }
        public string ActionArgs { get; set; }
        public ActivationTypeOption ActionType { get; set; }
        public string ImageUri { get; set;  }
        public string HintInputId { get; set;  }
    }
}
