// Plain stand-in for the native share plug-in (not the real one): the share sheet is logged and
// recorded in Shares (cleared by Engine.Reset) so tests can check it.
using System.Collections.Generic;
using UnityEngine;

public class FMNativeUtils
{
    public static readonly FMNativeUtils Instance = new FMNativeUtils();

    public readonly List<(string text, string subject, Texture2D texture)> Shares = new List<(string text, string subject, Texture2D texture)>();

    private FMNativeUtils()
    {
        Engine.OnReset += Shares.Clear;
    }

    public void OpenShareDialog(string text, string subject, Texture2D texture)
    {
        Debug.Log("Share dialog: " + text);
        Shares.Add((text, subject, texture));
    }
}
