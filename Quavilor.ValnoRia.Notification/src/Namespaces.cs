// Namespaces that files of this part import and that hold nothing.
namespace Quavilor.Data.Parser
{
}

namespace Quavilor.Foundation.Tasks
{
}

namespace Quavilor.Foundation.UI
{
}

namespace Quavilor.Foundation.Utility
{
}

namespace Quavilor.ValnoRia.Settings.Security
{
}

namespace Quavilor.ValnoRia.Notification.Core
{
}

namespace Quavilor.ValnoRia.Notification.FileTransfer
{
}

namespace Quavilor.ValnoRia.Notification.Resource
{
}
