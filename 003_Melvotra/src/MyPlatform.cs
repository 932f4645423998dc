/*
 * Platform flags are fixed readonly values, not detected at runtime. As set, only PC is true, so
 * IsDesktopPlatform returns true and GetCurrentPlatformString returns "PC".
 */
using UnityEngine;

public static class MyPlatform
{
    public static readonly bool EDITOR = false;

    public static readonly bool ANDROID = false;

    public static readonly bool IOS = false;

    public static readonly bool PC = true;
    
    public static readonly bool MAC = false;


    public static bool IsDesktopPlatform() {
        return EDITOR || MAC || PC;
    }

    public static string GetCurrentPlatformString() {
        if (IOS) return "IOS";
        if (ANDROID) return "ANDROID";
        if (PC) return "PC";
        if (MAC) return "MAC";

        return "EDITOR";
}
}
