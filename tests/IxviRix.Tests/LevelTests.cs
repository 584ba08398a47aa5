/*
 * Drives a real Game1 through GameDriver to check level changes, the win and game-over screens,
 * the camera bounds and quitting. ClearTable empties the table by filling the game's SameColorList
 * with every fixed ball's UID, calling DeleteBalls and running one frame. That lets a test finish
 * a level without aiming shots. The Escape test instead starts the built game as its own process
 * and presses keys in its window with xdotool.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using IxviRix;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace IxviRix.Tests
{
    public class LevelTests
    {
        /// <summary>Pops every fixed ball through the game's DeleteBalls, then runs the frame
        /// that removes them.</summary>
        static void ClearTable(GameDriver game)
        {
            // Emptied first so that only the fixed balls gathered on the next line are deleted,
            // not UIDs left over from earlier play.
            game.State.SameColorList.Clear();
            game.State.SameColorList.AddRange(game.BallsIn(Game1.BallStateList.FIXED).Select(b => b.Ball.UID));
            game.Game.DeleteBalls();
            game.Frames(1);
        }

        [Fact]
        public void ClearingLevelOneLaysOutLevelTwoAndClearingThatWins()
        {
            // Each test gets a fresh game whose random source is seeded with 1, so the layouts and
            // colours asserted below repeat from run to run.
            using var game = new GameDriver();
            game.Play();
            ClearTable(game);

            Assert.Equal((int)Game1.LevelList.LEVEL2, game.State.Level);
            // Level two lays out 21 fixed balls, against 30 on level one.
            Assert.Equal(21, game.BallsIn(Game1.BallStateList.FIXED).Count);
            Assert.Equal(GameDriver.Yellow, game.At(465, 185).Ball.BallColor);

            ClearTable(game);
            // Clearing level two ends the game as a win instead of laying out another level.
            Assert.Equal((int)Game1.StateList.WIN, game.State.State);
            // Sixty frames is one second of game clock, enough for the win picture to reach full
            // alpha.
            game.Frames(60);
            Assert.Equal(255, game.Field<Scene2DNode>("YouWinNode").Color.A);
            // 510 is 30 level-one balls plus 21 level-two balls, 51 popped at ten points each.
            Assert.Equal("Final Score:510", game.Field<TextNode>("FinalScore").Text);
        }

        [Fact]
        public void EnterOnTheEndScreenStartsANewGameFromLevelOne()
        {
            using var game = new GameDriver();
            game.Play();
            game.Shoot();
            // This red ball sits 15 pixels above y 600.
            game.Place(GameDriver.Red, 615, 585);
            // The next shot becomes the eighth, and the eighth lowers the grid by 50. That carries
            // the placed ball from y 585 to 635, past 600, which ends the game.
            game.State.NumberOfLaunch = 7;
            game.Shoot();
            Assert.Equal((int)Game1.StateList.GAMEOVER, game.State.State);
            game.Frames(60);
            Assert.Equal(255, game.Field<Scene2DNode>("GameOverNode").Color.A);
            // Only the prefix is checked, because the score depends on what the two shots did.
            Assert.StartsWith("Final Score:", game.Field<TextNode>("FinalScore").Text);

            // Enter on the end screen resets level, score and grid offset and lays out level one's
            // 30 balls again.
            game.Frames(1, Keys.Enter);
            Assert.Equal((int)Game1.StateList.PLAY, game.State.State);
            Assert.Equal((int)Game1.LevelList.LEVEL1, game.State.Level);
            Assert.Equal(0, game.State.Score);
            Assert.Equal(0, game.State.OffSetLevelY);
            Assert.Equal(30, game.BallsIn(Game1.BallStateList.FIXED).Count);
        }

        [Fact]
        public void TheCameraIsHeldInsideTheWorld()
        {
            using var game = new GameDriver();
            game.Play();
            foreach (var key in new[] { Keys.W, Keys.A, Keys.S, Keys.D })
            {
                // Each of W, A, S and D is held for ten frames, and the camera stays at the origin
                // in every direction.
                game.Frames(10, key);
                Assert.Equal(Vector2.Zero, game.Field<Camera2D>("camera2d").Position);
            }
        }

        /// <summary>Starts the game as a user does and presses Escape in its window with xdotool
        /// until it quits: keys reach a running game loop only through X events.</summary>
        [Fact]
        public void EscapeQuitsTheGame()
        {
            // The built game runs from the test output folder as a separate dotnet process.
            using var game = Process.Start(new ProcessStartInfo("dotnet", "IxviRix.dll") { WorkingDirectory = AppContext.BaseDirectory });
            // At most 120 rounds, each waiting up to 500 ms for the game to exit, so a game that
            // never quits does not hang the run.
            for (int i = 0; i < 120 && !game.HasExited; i++)
            {
                // xdotool prints one window id per line; the output is empty until the game window
                // exists, and then the round only waits.
                string window = Xdotool("search --name IxviRix").Split('\n')[0];
                if (window != "")
                {
                    Xdotool("windowfocus " + window);
                    // Escape is held for 300 ms so that it is still down when the game polls the
                    // keyboard in some frame.
                    Xdotool("keydown Escape");
                    Thread.Sleep(300);
                    Xdotool("keyup Escape");
                }
                game.WaitForExit(500);
            }
            // The result is read before Kill, so a game that had to be killed does not count as
            // having quit; Kill(true) also ends its child processes.
            bool quit = game.HasExited;
            if (!quit)
            {
                game.Kill(true);
            }
            Assert.True(quit);
            // Exit code 0 shows the game closed through its normal path.
            Assert.Equal(0, game.ExitCode);
        }

        static string Xdotool(string arguments)
        {
            // Standard output is read to the end before WaitForExit, so a full output pipe cannot
            // block the child while the test waits on it.
            using var run = Process.Start(new ProcessStartInfo("xdotool", arguments) { RedirectStandardOutput = true });
            string output = run.StandardOutput.ReadToEnd().Trim();
            run.WaitForExit();
            return output;
        }
    }
}
