using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

// The tests share static settings and one !MYINI.INI, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the camera service stand-in, writes !MYINI.INI and builds the scene with the start's
/// code, as a user starts the service and then the game. Debug.Log lines are collected in Log.
/// </summary>
public sealed class Harness : IDisposable
{
    public readonly CameraService Service;
    readonly StringWriter log = new StringWriter();
    readonly TextWriter stdout = Console.Out;

    /// <param name="strSettings">!MYINI.INI after its [Paths] section; null for no !MYINI.INI.</param>
    public Harness(string strSettings = "", bool bService = true)
    {
        string strMyINI = Path.Combine(AppContext.BaseDirectory, "!MYINI.INI");
        if (strSettings == null)
            File.Delete(strMyINI);
        else
            File.WriteAllText(strMyINI, "[Paths]\nPathToSharedMemoryINI=ILSMemory.INI\n" + strSettings);
        if (bService)
            Service = new CameraService(Path.Combine(AppContext.BaseDirectory, "ILSMemory.INI"));
        Console.SetOut(log);
        Scene.Build();
    }

    public string Log => log.ToString();

    public ILSMemoryInterface ILS => GameObject.Find("ILSMemoryInterface").GetComponent<ILSMemoryInterface>();

    public List<GameObject> Clones(string name) => PlayerLoop.Objects.Where(go => go.name == name + "(Clone)").ToList();

    /// <summary>
    /// Runs n frames; false once the game has quit.
    /// </summary>
    public bool Frames(int n = 1)
    {
        bool bRunning = true;
        for (int i = 0; i < n && bRunning; i++)
            bRunning = PlayerLoop.Frame();
        return bRunning;
    }

    public void Feed(params string[] lines)
    {
        foreach (string line in lines)
            Assert.Null(Service.Handle(line));
    }

    /// <summary>
    /// The raw pointer coordinates of a world point, for a view 16 wide and 10 high around 0/0.
    /// </summary>
    public static string Raw(float x, float y) => (int)((x + 8f) / 16f * 65536f) + " " + (int)((5f - y) / 10f * 65536f);

    public void Dispose()
    {
        Console.SetOut(stdout);
        Service?.Dispose();
    }

    [DllImport("libc")] static extern int dup(int fd);
    [DllImport("libc")] static extern int dup2(int fd, int fd2);
    [DllImport("libc")] static extern int close(int fd);

    /// <summary>
    /// What the message boxes of the Windows stand-in write on standard error meanwhile.
    /// </summary>
    public static string StandardError(Action action)
    {
        string path = Path.GetTempFileName();
        using (FileStream file = File.OpenWrite(path))
        {
            int saved = dup(2);
            dup2((int)file.SafeFileHandle.DangerousGetHandle(), 2);
            try { action(); }
            finally { dup2(saved, 2); close(saved); }
        }
        string text = File.ReadAllText(path);
        File.Delete(path);
        return text;
    }
}

/// <summary>
/// Keeps the click flags as the scripts see them, between the scripts and ILSMemoryUpdater.
/// </summary>
public class ClickProbe : MonoBehaviour
{
    public bool[] bLClicked, bRClicked;

    void Update()
    {
        ILSMemoryInterface ils = GameObject.Find("ILSMemoryInterface").GetComponent<ILSMemoryInterface>();
        bLClicked = (bool[])ils.bPointerButtonLClicked.Clone();
        bRClicked = (bool[])ils.bPointerButtonRClicked.Clone();
    }
}
