using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test that runs game code: a new empty scene, Resources pointed at the repo's
/// Assets/Resources, and PlayerPrefs kept in a fresh folder.
/// </summary>
public abstract class SceneTest : IDisposable
{
    public static readonly string RepoRoot = FindRoot();

    protected SceneTest()
    {
        EngineHost.Reset();
        Resources.Root = Path.Combine(RepoRoot, "Assets", "Resources");
        Application.persistentDataPath = Directory.CreateTempSubdirectory("parking-test").FullName;
        PlayerPrefs.DeleteAll();
    }

    public virtual void Dispose()
    {
        EngineHost.Reset();
    }

    private static string FindRoot([CallerFilePath] string source = "")
    {
        return Path.GetDirectoryName(Path.GetDirectoryName(source));
    }
}
