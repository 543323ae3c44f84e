using TMPro;
using UnityEngine;

/// <summary>
/// Does the host's part: builds the scene that Unity would load and runs the player loop until
/// the game quits. Start the camera service before the game.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Scene.Build();
        PlayerLoop.Run();
    }
}

public static class Scene
{
    /// <summary>
    /// ILSMemoryInterface comes first, as its Start reads the settings that the others use, and
    /// ILSMemoryUpdater last, so commands and clicks are sent and cleared after the scripts used them.
    /// </summary>
    public static void Build()
    {
        PlayerLoop.Reset();
        new GameObject("Main Camera").AddComponent<Camera>().orthographicSize = 5f;
        new GameObject("ILSMemoryInterface").AddComponent<ILSMemoryInterface>();

        GameObject goBackground = Prefab("Background");
        goBackground.AddComponent<MyBackground>();

        new GameObject("Cursors").AddComponent<CursorsScript>().goILSCursorPrefab = Prefab("Cursor");

        GameObject goCircle = Prefab("MagicCircle");
        goCircle.AddComponent<BoxCollider2D>();
        new GameObject("MagicCircles").AddComponent<MagicCirclesHandler>().goMagicCirclesPrefab = goCircle;

        GameObject goCornerPoints = new GameObject("CornerPoints");
        goCornerPoints.AddComponent<TextMeshPro>();
        CornerPoints cornerPoints = goCornerPoints.AddComponent<CornerPoints>();
        cornerPoints.goRed = Prefab("CornerRed");
        cornerPoints.goYellow = Prefab("CornerYellow");
        cornerPoints.goGreen = Prefab("CornerGreen");

        GameObject goQuit = new GameObject("QuitTheGame");
        goQuit.AddComponent<RectTransform>().rect = new Rect(0f, 0f, 2f, 1f);
        goQuit.transform.position = new Vector3(6.5f, 4f, 0f);
        goQuit.AddComponent<BoxCollider2D>();
        goQuit.AddComponent<ButtonHandler>();

        new GameObject("GameHandler").AddComponent<GameHandler>();
        new GameObject("ILSMemoryUpdater").AddComponent<ILSMemoryUpdater>();
    }

    /// <summary>
    /// An object with a blank sprite of its own.
    /// </summary>
    static GameObject Prefab(string name)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<SpriteRenderer>().sprite = new Sprite();
        return go;
    }
}
