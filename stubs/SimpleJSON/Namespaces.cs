// Stand-in for namespaces that the game's code imports and uses nothing from (SimpleJSON,
// UnityEngine.ConsoleScripts), not the real libraries: a namespace exists only with a type in it.
namespace SimpleJSON
{
    internal static class ImportedOnly { }
}

namespace UnityEngine.ConsoleScripts
{
    internal static class ImportedOnly { }
}
