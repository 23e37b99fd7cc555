// Stand-in for Unity's scene management (UnityEngine.SceneManagement), written for this project's build and tests.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.SceneManagement;

public struct Scene
{
    public int buildIndex { get; internal set; }
    public string name => Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(buildIndex));
}

public static class SceneManager
{
    // Stub-only: the scene paths of the build settings, index = build index.
    public static readonly List<string> BuildList = new();
    static int _active;

    public static int sceneCountInBuildSettings => BuildList.Count;
    public static void LoadScene(int buildIndex) => _active = buildIndex;
    public static Scene GetActiveScene() => new() { buildIndex = _active };
}

public static class SceneUtility
{
    public static string GetScenePathByBuildIndex(int buildIndex) =>
        buildIndex >= 0 && buildIndex < SceneManager.BuildList.Count ? SceneManager.BuildList[buildIndex] : "";
}
