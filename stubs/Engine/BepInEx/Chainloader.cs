// Stand-in for BepInEx's plugin loader (BepInEx.Bootstrap.Chainloader), written for this project's build and tests.
using System;
using UnityEngine;

namespace BepInEx.Bootstrap;

public static class Chainloader
{
    public static BaseUnityPlugin Load(Type pluginType)
    {
        var manager = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(manager);
        return (BaseUnityPlugin)manager.AddComponent(pluginType);
    }
}
