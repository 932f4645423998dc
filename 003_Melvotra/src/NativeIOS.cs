/*
 * Declares an empty public class with no fields, methods or native bindings.
 */
using AOT;
using UnityEngine;

public class NativeIOS
{
}
