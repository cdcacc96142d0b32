// Stand-ins for the UnityEngine.UI, UnityEngine.SceneManagement, UnityEngine.SocialPlatforms and
// UnityEngine.Events namespaces: src imports them but uses nothing in them. Each holds one internal
// marker type so that the namespace exists in the compiled stand-in assembly.
namespace UnityEngine.UI
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.SceneManagement
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.SocialPlatforms
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.Events
{
    internal static class NamespaceMarker
    {
    }
}
