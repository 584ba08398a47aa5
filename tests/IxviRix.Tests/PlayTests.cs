/*
 * Plays level one through GameDriver to check launcher turning, loading and automatic firing, wall
 * bounces and snapping, colour pops, the falling bonus and the grid's descent. Every test starts a
 * fresh game with the same random seed. The slots asserted here therefore come from the same
 * level-one layout each time. Shoot fires straight up unless the launcher was turned first with
 * Left or Right frames.
 */
using System.Collections.Generic;
using System.Linq;
using IxviRix;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace IxviRix.Tests
{
    public class PlayTests
    {
        const int Red = GameDriver.Red, Purple = GameDriver.Purple;
        const int Bullet = (int)Game1.BallStateList.BULLET, Fixed = (int)Game1.BallStateList.FIXED;

        [Fact]
        public void LeftAndRightTurnTheLauncherBetween190And350Degrees()
        {
            using var game = new GameDriver();
            game.Play();
            // The launcher sprite is kept in node2DList, apart from the balls.
            var launcher = game.Field<List<Scene2DNode>>("node2DList").Single(n => n.ObjectType == (int)Game1.SpriteType.LAUNCHER);

            // One second of Right pins the angle at its upper limit; the range accepts the last
            // step passing 350 by up to three degrees.
            game.Frames(60, Keys.Right);
            Assert.InRange(MathHelper.ToDegrees(game.State.Launcher.Angle), 350, 353);
            // The sprite's rotation follows the launcher angle held in the game state.
            Assert.Equal(launcher.Rotation, game.State.Launcher.Angle);

            // Two seconds of Left are enough to swing from about 350 degrees down to the lower
            // limit near 190.
            game.Frames(120, Keys.Left);
            Assert.InRange(MathHelper.ToDegrees(game.State.Launcher.Angle), 187, 190);
        }

        [Fact]
        public void ABallRollsInUpFiresItAndAtSevenSecondsItFiresByItself()
        {
            using var game = new GameDriver();
            game.Play();
            var loaded = game.Loaded();
            // While one ball waits on the launcher, exactly one more waits behind it.
            var queued = game.BallsIn(Game1.BallStateList.WAITPREPARE).Single();
            Assert.Equal(640, loaded.Position.X);
            Assert.All(new[] { loaded, queued }, b => Assert.NotEqual(Purple, b.Ball.BallColor));

            game.Frames(1, Keys.Up);
            Assert.Equal(Bullet, loaded.Ball.State);
            // A press of Up counts as one launch.
            Assert.Equal(1, game.State.NumberOfLaunch);

            var next = game.Loaded();
            var shown = new HashSet<string>();
            int frames = 0;
            // The loop stops once the next ball fires on its own, or after 8 × 60 = 480 frames if
            // it never does.
            while (next.Ball.State != Bullet && frames < 8 * 60)
            {
                game.Frames(1);
                frames++;
                // Texts are collected on every frame, because each countdown text is shown only
                // for part of the wait.
                shown.UnionWith(game.Field<List<TextNode>>("textNodeList").Select(t => t.Text));
            }
            // Firing by itself must come between 360 and 420 frames, that is 6 to 7 seconds after
            // the ball is loaded.
            Assert.InRange(frames, 6 * 60, 7 * 60);
            // Checks that each of the three countdown texts was on screen in some frame.
            Assert.Subset(shown, new HashSet<string> { "3", "2!", "1!!" });
        }

        [Fact]
        public void TheBallBouncesOffTheSideWallAndSticksInTheNearestSlot()
        {
            using var game = new GameDriver();
            game.Play();
            var first = game.Shoot();
            Assert.Equal(Fixed, first.Ball.State);
            // (615, 285) is the free slot just below the level-one ball at (640, 235) that a
            // straight shot meets.
            Assert.Equal(new Vector2(615, 285), first.Position);

            var ball = game.Loaded();
            // A second of Left turns the launcher to its low limit near 190 degrees before firing.
            game.Frames(60, Keys.Left);
            game.Frames(1, Keys.Up);
            Assert.True(ball.Ball.Speed.X > 0);
            game.Frames(20);
            // Twenty frames later the sign of the horizontal speed has flipped, so the ball has
            // bounced off a side wall and stays within the table's x range.
            Assert.True(ball.Ball.Speed.X < 0);
            Assert.InRange(ball.Position.X, 440, 840);
        }

        [Fact]
        public void ThreeOrMoreOfOneColourPopForTenEach()
        {
            using var game = new GameDriver();
            game.Play();
            // The red shot sticks at (615, 285) beside the four level-one reds, making a group of
            // five.
            game.Shoot(Red);
            game.Frames(1);

            var red = new[] { (640, 235), (690, 235), (665, 185), (715, 185), (615, 285) };
            Assert.All(red, p => Assert.Null(game.At(p.Item1, p.Item2)));
            // 50 is five popped balls at ten points each, each shown as its own "+10" text and
            // explosion.
            Assert.Equal(50, game.State.Score);
            Assert.Equal(5, game.Field<List<TextNode>>("textNodeList").Count(t => t.Text == "+10"));
            Assert.Equal(5, game.Balls.Count(b => b.ObjectType == (int)Game1.SpriteType.EXPLOSION));
        }

        [Fact]
        public void ABallCutOffFromTheTopRowFallsForABonus()
        {
            using var game = new GameDriver();
            game.Play();
            game.Loaded();
            // Two frames of Right tilt the launcher just enough for the shot to stick at (665,
            // 285) instead of (615, 285).
            game.Frames(2, Keys.Right);
            var hanging = game.Shoot(Purple);
            Assert.Equal(new Vector2(665, 285), hanging.Position);

            game.Loaded();
            // Four frames of Left tilt the launcher back past straight up, so the red shot joins
            // the red group. That pops the balls the purple one hung from.
            game.Frames(4, Keys.Left);
            game.Shoot(Red);

            Assert.Equal((int)Game1.BallStateList.FALLING, hanging.Ball.State);
            Assert.Single(game.BallsIn(Game1.BallStateList.FALLING));
            // 70 is five popped reds at ten points plus one fallen ball counted twice over.
            Assert.Equal(5 * 10 + 2 * 10, game.State.Score);
            game.Frames(60);
            // Within a second the fallen ball has left the ball list.
            Assert.DoesNotContain(hanging, game.Balls);
        }

        [Fact]
        public void EveryEighthShotTheGridMovesDownUntilABallReaches600()
        {
            using var game = new GameDriver();
            game.Play();
            // The top-left ball of level one, used to measure how far the grid moves.
            var corner = game.At(465, 85);
            for (int shot = 1; shot <= 7; shot++)
            {
                game.Shoot();
            }
            Assert.Equal(7, game.State.NumberOfLaunch);
            // After seven shots the grid has not moved.
            Assert.Equal(85, corner.Position.Y);

            game.Shoot();
            // The eighth shot lowers the whole grid by 50, moving the corner ball from y 85 to
            // 135.
            Assert.Equal(50, game.State.OffSetLevelY);
            Assert.Equal(135, corner.Position.Y);

            // The game keeps shooting, up to shot 40, until some fixed ball reaches y 600 and the
            // game is lost.
            for (int shot = 9; shot <= 40 && game.State.State == (int)Game1.StateList.PLAY; shot++)
            {
                game.Shoot();
            }
            Assert.Equal((int)Game1.StateList.GAMEOVER, game.State.State);
            Assert.Contains(game.BallsIn(Game1.BallStateList.FIXED), b => b.Position.Y >= 600);
        }
    }
}
