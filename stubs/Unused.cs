// Stand-in for Windows namespaces that the view model imports and uses nothing from.
namespace Windows.ApplicationModel.Core
{
}

namespace Windows.Media.Audio
{
}

namespace Windows.Media.Capture
{
}

namespace Windows.Media.MediaProperties
{
}

namespace Windows.Storage.Streams
{
}
