// The VCLib namespaces that CacheState imports; it uses none of their types.
namespace VCLib.Entities.Extensions
{
}

namespace VCLib.Expressions
{
}
