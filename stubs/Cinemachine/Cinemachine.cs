// Stand-in for the Cinemachine package's namespace (Unity package, not available here): the game's
// files import it but use none of its types, so only the namespace is needed.
namespace Cinemachine {
    internal static class CinemachineNamespace { }
}
