using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts a scene of the example from the project's root, where src plays the Assets folder.</summary>
static class Play
{
    public static void Scene(string name)
    {
        string dir = System.AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "Game.sln")))
            dir = Path.GetDirectoryName(dir);
        Directory.SetCurrentDirectory(dir);
        Scenes.Start(name);
    }
}
