// Stands in for BepInEx 5, the plugin loader: the plugin attribute and the plugin base class.
// The host does the chainloader's part by adding the plugin to a GameObject kept across scenes.
using System;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
    }
}

namespace HarmonyLib
{
    // Stands in for HarmonyX's Harmony.UnpatchSelf, which BepInEx ships and Lib.Harmony lacks.
    public static class HarmonyXExtensions
    {
        // Removes every patch made under this instance's id, through Lib.Harmony.
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
