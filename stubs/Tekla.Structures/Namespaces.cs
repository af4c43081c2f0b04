// Stand-in for host namespaces that the plug-ins import but use nothing from (a namespace exists only with a type in it).
namespace Tekla.Structures.Datatype
{
    internal static class NamespaceMarker
    {
    }
}
