// Stand-in for namespaces that src only imports and never calls into: DG.Tweening (+ .Core.Enums),
// UnityEngine.Rendering and UnityEngine.UIElements.
namespace DG.Tweening { internal static class ImportedOnly { } }
namespace DG.Tweening.Core.Enums { internal static class ImportedOnly { } }
namespace UnityEngine.Rendering { internal static class ImportedOnly { } }
namespace UnityEngine.UIElements { internal static class ImportedOnly { } }
