// Stand-in for the Facebook SDK's namespaces: the game imports them and uses nothing in them.
namespace Facebook { }
namespace Facebook.Unity { }
