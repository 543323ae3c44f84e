// Stand-in for the camera service, run by hand: reads xyk / ctrl / wait lines on standard input
// and prints every command the game sends, until the end of its input.
using System;
using System.IO;
using System.Threading;

public static class Program
{
    public static void Main(string[] args)
    {
        string strILSMemoryINI = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "ILSMemory.INI");
        using CameraService service = new CameraService(strILSMemoryINI);
        Console.WriteLine("Camera service stand-in ready: xyk|ctrl POINTER X Y KEY, wait MS");
        object oLock = new object();
        // The commands are printed while the service waits for input, too.
        using Timer timer = new Timer(_ => { lock (oLock) Print(service); }, null, 0, 20);
        string strLine;
        while ((strLine = Console.ReadLine()) != null)
        {
            string strComplaint = service.Handle(strLine);
            if (strComplaint != null)
                Console.Error.WriteLine(strComplaint);
        }
        timer.Dispose();
        lock (oLock)
            Print(service);
    }

    static void Print(CameraService service)
    {
        foreach (string strLine in service.Drain())
            Console.WriteLine(strLine);
    }
}
