/*
 * Wraps a running Coroutine in an iterator that yields it, so UniTask's IEnumerator conversion can
 * await it on the given MonoBehaviour.
 */
using Cysharp.Threading.Tasks;
using System.Collections;
using UnityEngine;

namespace Melvotra.Utils
{
    public static class CoroutineUtils
    {
        public static UniTask ToUniTask(this Coroutine coroutine, MonoBehaviour monoBehaviour)
            => coroutine.ConvertIntoIEnumerator().ToUniTask(monoBehaviour);

        private static IEnumerator ConvertIntoIEnumerator(this Coroutine coroutine)
        {
            yield return coroutine;
        }
    }
}
