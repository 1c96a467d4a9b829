// Stand-in for Rewired (input manager): the game only imports the namespace. A namespace reaches
// the game's assembly only through a type in it, hence this empty marker.
namespace Rewired {
	static class Namespace {}
}
