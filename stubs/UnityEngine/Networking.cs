// Stand-in for the Unity engine: the UnityEngine.Networking namespace. src only names it in a using
// directive and calls nothing in it, so it holds a single internal placeholder type.
namespace UnityEngine.Networking
{
    internal static class NetworkingNamespace
    {
    }
}
