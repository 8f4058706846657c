/*
 * Boots a game on a new temporary data folder, runs it for five seconds, and expects a screen line
 * ending in the version-check message.
 */
using System;
using System.IO;
using Player;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartEndsAtTheApkCheck()
    {
        // A new GUID for each run keeps runs from sharing a data folder.
        string data = Path.Combine(Path.GetTempPath(), "StartTests-" + Guid.NewGuid().ToString("N"));
        try
        {
            Game game = new Game(data);
            game.Start();
            game.RunSeconds(5);
            Assert.Contains(game.Screen(), line => line.EndsWith(": Please use the original version!"));
            game.Quit();
        }
        finally
        {
            // Deletion happens even if the assertion fails.
            if (Directory.Exists(data)) Directory.Delete(data, true);
        }
    }
}
