// Stand-in for Oracle.DataAccess (ODP.NET), which no registry here serves: the library imports
// its namespace and uses nothing from it. A namespace reaches another assembly only through a
// type in it, hence the one empty internal class.
namespace Oracle.DataAccess.Client
{
    internal class NamespaceMarker
    {
    }
}
