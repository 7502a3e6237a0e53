#if !NET5
namespace System.Runtime.CompilerServices
{
    internal class IsExternalInit
    {
    }
}
#endif
