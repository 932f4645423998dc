// Stand-in for UniTask's Cysharp.Threading.Tasks.Linq namespace: imported by the code, no member used.
namespace Cysharp.Threading.Tasks.Linq
{
    internal static class UniTaskAsyncEnumerable { }
}
