/*
 * Returns the GameObject's existing component of type T or adds one, so repeated calls do not
 * stack duplicates.
 */
using UnityEngine;

namespace Melvotra.Utils
{
    public static class ComponentUtils
    {
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            if (component == null)
            {
                component = gameObject.AddComponent<T>();
            }
            return component;
        }
    }
}
