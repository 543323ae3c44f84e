/*
 * Covers the layer between the game and the shared memory service: reading settings from the INI
 * text, attaching and rejecting a block, turning pointer reports into positions and click flags,
 * and sending changed command slots. The tests read game.ILS arrays, or fill dwCommandCollector
 * and dwCommandChanged by hand, and then call Frames so the next update handles them. The last
 * test pushes enough reports and commands through to make the fifos wrap.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class SharedMemoryTests
{
    [Fact]
    public void StartReadsTheSettingsFromMyINI()
    {
        using Harness game = new Harness("[General]\nDebugLogSharedMemoryDetails=false\n[Control]\nGameMode=2\nMasterPointer=5\nRadius=2.5\nMoveSpeed=7.5\n");
        Assert.True(game.Frames());
        Assert.Equal("ILSMemory.INI", SettingsFromMyINI.strPathToSharedMemoryINI);
        Assert.False(SettingsFromMyINI.bDebugLogSharedMemoryDetails);
        Assert.Equal(2, SettingsFromMyINI.iGameMode);
        Assert.Equal(5u, SettingsFromMyINI.dwMasterPointer);
        Assert.Equal(2.5f, SettingsFromMyINI.fRadius);
        Assert.Equal(7.5f, SettingsFromMyINI.fMoveSpeed);
    }

    [Theory]
    [InlineData(null, "Can not read file !MYINI.INI")]
    [InlineData("[Control]\nRadius=0.5\n", "[Control], Radius is too small")]
    [InlineData("[Control]\nMoveSpeed=150\n", "[Control], MoveSpeed is out of range (0.2...100.0)")]
    public void BadSettingsShowTheirMessageAndQuit(string strSettings, string strMessage)
    {
        using Harness game = new Harness(strSettings);
        bool bRunning = true;
        Assert.Contains("ILSMemoryInterface - Error: " + strMessage, Harness.StandardError(() => bRunning = game.Frames()));
        Assert.False(bRunning);
    }

    [Fact]
    public void AttachLogsWhatTheServiceReports()
    {
        using Harness game = new Harness("[General]\nDebugLogSharedMemoryDetails=TRUE\n");
        Assert.True(game.Frames());
        Assert.Contains("NumberOfCamerasSupported 16 NumberOfPointersSupported 600 NumberOfFramesPerSecond 60", game.Log);
        Assert.Contains("Separation string: ;" + Environment.NewLine, game.Log);
    }

    [Fact]
    public void AttachFailsWithoutTheServiceOrOnAnotherVersion()
    {
        using (Harness game = new Harness(bService: false))
        {
            bool bRunning = true;
            Assert.Contains("Can not open the shared memory ILSSharedMemory", Harness.StandardError(() => bRunning = game.Frames()));
            Assert.False(bRunning);
        }
        using (Harness game = new Harness())
        {
            // Overwrites the version word at byte offset 4 of the service's block, so attaching
            // must reject it.
            using (FileStream block = new FileStream("/dev/shm/ILSSharedMemory", FileMode.Open))
            {
                block.Position = 4;
                block.Write(BitConverter.GetBytes(571610114));
            }
            bool bRunning = true;
            Assert.Contains("has size 39380588 and version 571610114", Harness.StandardError(() => bRunning = game.Frames()));
            Assert.False(bRunning);
            // Nothing stays attached: the updates only note that there is no shared memory.
            Assert.Contains("Error: Can not access shared memory", game.Log);
        }
    }

    [Fact]
    public void PointerReportsBecomePositionsButtonsAndOneFrameClicks()
    {
        using Harness game = new Harness();
        ClickProbe probe = GameObject.Find("GameHandler").AddComponent<ClickProbe>();
        // Raw 100 100 gives no valid position, even with a button pressed.
        game.Feed("xyk 3 100 100 C100");
        game.Frames();
        Assert.False(game.ILS.bPointerPosValid[3]);

        // bLClicked is true only in the frame when the left button goes down; the next frame
        // clears it while bPointerButtonLPressed stays set.
        game.Feed("xyk 3 16384 16384 C100");
        game.Frames();
        Assert.Equal((-4f, 2.5f), (game.ILS.flPointerX[3], game.ILS.flPointerY[3]));
        Assert.True(game.ILS.bPointerPosValid[3] && game.ILS.bPointerKeysValid[3] && game.ILS.bPointerButtonLPressed[3]);
        Assert.True(probe.bLClicked[3]);
        Assert.False(game.ILS.bPointerButtonRPressed[3] || probe.bRClicked[3]);

        game.Frames();
        Assert.True(game.ILS.bPointerButtonLPressed[3]);
        Assert.False(probe.bLClicked[3]);

        // With key word 4200 the position is invalid but the keys are valid. The last good x of -4
        // is kept, the right button registers a click, and the left button is released.
        game.Feed("xyk 3 0 0 4200", "xyk 80 0 0 C300");
        game.Frames();
        Assert.False(game.ILS.bPointerPosValid[3]);
        Assert.Equal(-4f, game.ILS.flPointerX[3]);
        Assert.True(game.ILS.bPointerKeysValid[3] && probe.bRClicked[3]);
        Assert.False(game.ILS.bPointerButtonLPressed[3]);

        // Key word 8000 marks the keys as not valid too.
        game.Feed("xyk 3 0 0 8000");
        game.Frames();
        Assert.False(game.ILS.bPointerKeysValid[3]);
    }

    [Fact]
    public void ChangedCommandSlotsAreSentOnceAndCleared()
    {
        using Harness game = new Harness();
        game.Frames();
        // Slot values are sent only for a row whose dwCommandChanged is set. The message names
        // command 160 + row, here 163, and lists every non-zero slot.
        game.ILS.dwCommandCollector[3, 7] = 5;
        game.ILS.dwCommandCollector[3, 599] = 1;
        game.ILS.dwCommandChanged[3] = 1;
        game.Frames();
        Assert.Equal(new[] { "pcmd 163 7=5 599=1" }, game.Service.Drain());
        // After sending, the row's flag and slots are zeroed, so the next frame sends nothing.
        Assert.Equal(0u, game.ILS.dwCommandChanged[3]);
        Assert.Equal(0u, game.ILS.dwCommandCollector[3, 7]);
        game.Frames();
        Assert.Empty(game.Service.Drain());
    }

    [Fact]
    public void TheFifosWrapAround()
    {
        using Harness game = new Harness();
        game.Frames();
        // Two batches of 12000 reports are fed, each drained in one frame, so the report fifo has
        // to wrap.
        for (int iBatch = 0; iBatch < 2; iBatch++)
        {
            for (int i = 1; i <= 12000; i++)
                game.Feed("xyk 3 " + (iBatch * 20000 + i) + " 0 C000");
            game.Frames();
        }
        // The last report has x = 20000 + 12000 = 32000, which maps to -8 + 32000*16/65536 =
        // -0.1875.
        Assert.Equal(-8f + 32000f * 16f / 65536f, game.ILS.flPointerX[3]);

        for (uint dwFrame = 0; dwFrame < 90; dwFrame++)
        {
            for (int i = 0; i < 10; i++)
            {
                // Ten rows change every frame for 90 frames, so the command fifo wraps too. Row
                // 9's message is checked for the current frame's value.
                game.ILS.dwCommandCollector[i, 0] = dwFrame + 1;
                game.ILS.dwCommandChanged[i] = 1;
            }
            game.Frames();
            Assert.Equal("pcmd 169 0=" + (dwFrame + 1), game.Service.Drain()[9]);
        }
    }
}
