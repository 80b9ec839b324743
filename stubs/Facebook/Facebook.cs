// Stand-in for the Facebook SDK's namespaces: the game imports them and uses nothing in them.
namespace Facebook { internal static class Empty { } }
namespace Facebook.Unity { internal static class Empty { } }
