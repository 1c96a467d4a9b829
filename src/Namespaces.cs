// Namespaces the game's files name in a using directive and that hold nothing the game uses.
namespace LordaRel.Util { }
namespace FenmeLin.SceneManagement { }
namespace FenmeLin.Tween { }
namespace FenmeLin.Util { }
namespace FenmeLin.Util.MeshCombiner { }
