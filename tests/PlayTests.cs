/*
 * Drives the whole game through a Harness. Each test sets the settings text, feeds text reports
 * such as "xyk pointer x y keys" or "ctrl ...", and advances frames. It then checks scene objects,
 * the commands drained from the fake service, or the log. Frames returns false once the game has
 * quit, and the quit test relies on that. Raw x values map to world space as -8 + raw*16/65536, so
 * 16384 lands at -4.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using TMPro;
using UnityEngine;
using Xunit;

public class PlayTests
{
    [Fact]
    public void CursorsFollowValidPointersInTheirColours()
    {
        using Harness game = new Harness();
        game.Frames();
        // One cursor clone exists per pointer slot, and each stays hidden until its pointer sends
        // a valid report.
        var cursors = game.Clones("Cursor");
        Assert.Equal(80, cursors.Count);
        Assert.All(cursors, cursor => Assert.False(cursor.GetComponent<Renderer>().enabled));

        // Pointer 5 sends a report with no button pressed, so its cursor shows at (-4, 2.5) in the
        // light green checked below.
        game.Feed("xyk 5 16384 16384 C000");
        game.Frames();
        Renderer renderer = cursors[5].GetComponent<Renderer>();
        Assert.True(renderer.enabled);
        Assert.Equal((-4f, 2.5f), (cursors[5].transform.position.x, cursors[5].transform.position.y));
        Assert.Equal(new Color(0.45f, 1f, 0.45f), renderer.material.color);
        // Cursor 0 never got a report, so it keeps the green it started with.
        Assert.Equal(new Color(0.2f, 1f, 0.2f), cursors[0].GetComponent<Renderer>().material.color);

        // Each key word with a pressed button turns the cursor red, brighter the more it asserts:
        // C100 gives 0.5, C200 gives 0.75 and C300 gives 1.
        foreach (var (key, red) in new[] { ("C100", 0.5f), ("C200", 0.75f), ("C300", 1f) })
        {
            game.Feed("xyk 5 16384 16384 " + key);
            game.Frames();
            Assert.Equal(new Color(red, 0f, 0f), renderer.material.color);
        }

        // With the 8000 key word the report counts as not valid, and the cursor is hidden again.
        game.Feed("xyk 5 16384 16384 8000");
        game.Frames();
        Assert.False(renderer.enabled);
    }

    [Fact]
    public void Mode0ClicksBecomeTargetCommands()
    {
        using Harness game = new Harness("[Control]\nGameMode=0\n");
        game.Frames();
        // Four clicks on the same spot give three target commands; the fourth report, from pointer
        // 10, must produce none.
        game.Feed("xyk 0 100 100 C300", "xyk 79 100 100 C100", "xyk 26 100 100 C200", "xyk 10 100 100 C300");
        game.Frames();
        // The command number counts up per click (160, 161, 162) and carries the clicking pointer
        // as slot=1.
        Assert.Equal(new[] { "pcmd 160 0=1", "pcmd 161 79=1", "pcmd 162 26=1" }, game.Service.Drain());
    }

    [Fact]
    public void Mode1CirclesOrbitAndClicksOverThemSendCommands()
    {
        using Harness game = new Harness("[Control]\nRadius=3.0\nMoveSpeed=100\n");
        game.Frames();
        var circles = game.Clones("MagicCircle");
        // Red, green and blue circles are made in that order.
        Assert.Equal(new[] { new Color(1f, 0f, 0f), new Color(0f, 1f, 0f), new Color(0f, 0f, 1f) }, circles.Select(c => c.GetComponent<Renderer>().material.color));
        for (int i = 0; i < 3; i++)
        {
            // The circles orbit at Radius 3, taking MoveSpeed seconds per turn, with a third of a
            // turn between each. At Time.time 0, circle 1 sits at angle 2π/3, so x = 3*sin(2π/3) ≈
            // 2.598.
            double angle = Time.time * 2 * Math.PI / 100 + i * 2 * Math.PI / 3;
            Assert.Equal(3 * Math.Sin(angle), circles[i].transform.position.x, 3);
            Assert.Equal(3 * Math.Cos(angle), circles[i].transform.position.y, 3);
        }

        // Turns a circle's world position back into the raw "x y" text of a report, so a click
        // lands on it.
        string At(int i) => Harness.Raw(circles[i].transform.position.x, circles[i].transform.position.y);
        game.Feed("xyk 4 " + At(0) + " C100", "xyk 5 " + At(1) + " C200", "xyk 6 " + At(2) + " C300", "xyk 7 32768 32768 C300");
        game.Frames();
        // Circle 0 sends command 160, circle 1 sends 164 and circle 2 sends 168. The click at
        // 32768 32768 hits no circle and sends nothing.
        Assert.Equal(new[] { "pcmd 160 4=1", "pcmd 164 5=1", "pcmd 168 6=1" }, game.Service.Drain());
    }

    [Fact]
    public void Mode2CalibratesTheCornersWithTheMasterPointer()
    {
        using Harness game = new Harness("[Control]\nGameMode=2\nMasterPointer=3\n");
        game.Frames();
        CornerPoints cornerPoints = GameObject.Find("CornerPoints").GetComponent<CornerPoints>();
        TextMeshPro text = cornerPoints.GetComponent<TextMeshPro>();
        var corners = game.Clones("CornerRed").Select(c => c.GetComponent<SpriteRenderer>()).ToList();
        // The corner markers go upper left, upper right, lower left, lower right, which is the
        // order calibration asks for them.
        Assert.Equal(new[] { (-7.6f, 4.6f), (7.6f, 4.6f), (-7.6f, -4.6f), (7.6f, -4.6f) }, corners.Select(c => (c.transform.position.x, c.transform.position.y)));
        Assert.Equal("Click the upper button on the master pointer to start calibration", text.text);

        // Neither a press from pointer 4 nor a C100 press from the master starts calibration. Only
        // the periodic "ctrl 82" syncs may be sent, and the prompt is unchanged.
        game.Feed("ctrl 3 10 10 C100", "ctrl 4 10 10 C200");
        game.Frames(3);
        Assert.DoesNotContain(game.Service.Drain(), line => line != "ctrl 82");
        Assert.Equal("Click the upper button on the master pointer to start calibration", text.text);

        // The master's C200 press starts calibration: it sends "ctrl 80" and marks the first
        // corner yellow.
        game.Feed("ctrl 3 10 10 C200");
        game.Frames(2);
        Assert.Equal(new[] { "ctrl 80" }, game.Service.Drain().Where(line => line != "ctrl 82"));
        Assert.Equal(cornerPoints.goYellow.GetComponent<SpriteRenderer>().sprite, corners[0].sprite);
        Assert.Equal("Click the top left corner with the lower button on the master pointer", text.text);

        string[] clicks = { "1000 2000", "60000 2100", "1100 60000", "61000 62000" };
        for (int i = 0; i < 4; i++)
        {
            // Each corner takes a release (C000) and then a C100 press, so that a held button
            // cannot confirm two corners.
            game.Feed("ctrl 3 " + clicks[i] + " C000", "ctrl 3 " + clicks[i] + " C100");
            game.Frames(2);
            Assert.Equal(cornerPoints.goGreen.GetComponent<SpriteRenderer>().sprite, corners[i].sprite);
            if (i < 3)
                Assert.Equal(cornerPoints.goYellow.GetComponent<SpriteRenderer>().sprite, corners[i + 1].sprite);
            game.Frames();
        }
        // Once the fourth corner is set, all eight raw values go out in one "ctrl 83" message,
        // followed by "ctrl 81".
        Assert.Equal(new[] { "ctrl 83 0=1000 1=2000 2=60000 3=2100 4=1100 5=60000 6=61000 7=62000", "ctrl 81" }, game.Service.Drain().Where(line => line != "ctrl 82"));
        Assert.Equal("The camera has been calibrated successfully!", text.text);
    }

    [Fact]
    public void Mode2RetriggersEvery800MsWhileTheMasterDataIsValid()
    {
        using Harness game = new Harness("[Control]\nGameMode=2\n");
        // Runs real frames for wall-clock time, because the 800 ms retrigger is timed by the clock
        // and not by frame count.
        void RunFor(int iMilliseconds)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (stopwatch.ElapsedMilliseconds < iMilliseconds)
            {
                game.Frames();
                Thread.Sleep(10);
            }
        }
        // Each master report (camera 0xA0) asks for a sync at once, then the valid data every 800 ms.
        game.Feed("ctrl 0 100 100 C000");
        game.Frames();
        Assert.Equal(new[] { "ctrl 82" }, game.Service.Drain());
        // Over 1900 ms the retrigger fires at about 800 and 1600 ms, giving two more syncs.
        RunFor(1900);
        Assert.Equal(new[] { "ctrl 82", "ctrl 82" }, game.Service.Drain());

        // A report with 0000 keys still asks for one sync at once, but since its data is not valid
        // it is never repeated.
        game.Feed("ctrl 0 100 100 0000");
        game.Frames();
        Assert.Equal(new[] { "ctrl 82" }, game.Service.Drain());
        RunFor(900);
        Assert.Empty(game.Service.Drain());
    }

    [Fact]
    public void TheMasterPointerPressingTheQuitButtonQuitsAndDetaches()
    {
        using Harness game = new Harness("[Control]\nMasterPointer=2\n");
        game.Frames();
        // A release by the master and a press by another pointer on the quit spot must not quit.
        game.Feed("xyk 2 " + Harness.Raw(6.5f, 4f) + " C000", "xyk 1 " + Harness.Raw(6.5f, 4f) + " C100");
        Assert.True(game.Frames());
        game.Feed("xyk 2 " + Harness.Raw(5f, 4f) + " C100");
        Assert.True(game.Frames());
        game.Feed("xyk 2 " + Harness.Raw(7f, 3.7f) + " C100");
        // Only a master press on the quit button quits, which makes Frames return false. The
        // shared memory is then detached.
        Assert.False(game.Frames());
        Assert.Contains("The master pointer clicked the QuitTheGame button!", game.Log);
        Assert.Contains("ILSMemoryInterface.Detach" + Environment.NewLine + "Closing the file handle", game.Log);
    }

    [Fact]
    public void TheBackgroundFillsTheCameraView()
    {
        using Harness game = new Harness();
        game.Frames();
        Vector3 scale = GameObject.Find("Background").transform.localScale;
        // The background is scaled to the 16 by 10 world span that the pointer mapping uses.
        Assert.Equal((16f, 10f), (scale.x, scale.y));
    }
}
