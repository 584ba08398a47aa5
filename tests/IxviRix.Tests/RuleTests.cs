/*
 * Calls the game's rule methods directly rather than aiming shots, setting fields of the game
 * state by hand where a case needs them. The methods are GetClosestGridPosition, AnalyzeGrid,
 * AnalyzeIfFalling and DetectFallingBalls. The checks cover snapping to slots, finding a
 * same-colour group, spotting a cluster cut off from the top row and scoring a shot placed beside
 * other balls.
 */
using System.Linq;
using IxviRix;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace IxviRix.Tests
{
    public class RuleTests
    {
        const int Red = GameDriver.Red, Purple = GameDriver.Purple;

        [Fact]
        public void BallsSnapToTheNearestFreeSlotOnFullAndShiftedRowsBelowTheGridOffset()
        {
            using var game = new GameDriver();
            // A full row starts at x 465 and a shifted row at 490, rows being 50 apart. So (472,
            // 295) snaps to (465, 285) and (483, 328) snaps to (490, 335).
            Assert.Equal(new Vector2(465, 285), game.Game.GetClosestGridPosition(new Vector2(472, 295)));
            Assert.Equal(new Vector2(490, 335), game.Game.GetClosestGridPosition(new Vector2(483, 328)));
            // Level 1 holds (640, 235): a shot seen first at y 259.55, as after a 33 ms frame, takes the free slot below.
            Assert.Equal(new Vector2(615, 285), game.Game.GetClosestGridPosition(new Vector2(640, 259.55f)));

            // With the grid 50 lower, the top row sits at y 135 and still starts at x 465.
            game.State.OffSetLevelY = 50;
            Assert.Equal(new Vector2(465, 135), game.Game.GetClosestGridPosition(new Vector2(472, 145)));
        }

        [Fact]
        public void AGroupIsFoundThroughSameColourNeighboursAndTwoDoNotPop()
        {
            using var game = new GameDriver();
            game.Play();
            // Starting from the corner ball, the search gathers the four same-coloured balls
            // joined through neighbours; both lists are sorted before comparing.
            game.Game.AnalyzeGrid(game.At(465, 85));
            var group = new[] { (465, 85), (515, 85), (490, 135), (540, 135) }.Select(p => game.At(p.Item1, p.Item2).Ball.UID);
            Assert.Equal(group.OrderBy(u => u), game.State.SameColorList.OrderBy(u => u));

            var first = game.Shoot(Purple);
            var second = game.Shoot(Purple);
            // The second purple shot lands on the slot below the first.
            Assert.Equal(new Vector2(640, 335), second.Position);
            Assert.True(first.Active && second.Active);
            // Two touching balls of one colour stay on the table and earn nothing.
            Assert.Equal(0, game.State.Score);
        }

        [Fact]
        public void OnlyAClusterThatNeverReachesTheTopRowIsFallingAndEachFallenOneCountsForTheBonus()
        {
            using var game = new GameDriver();
            game.Play();
            game.Game.AnalyzeIfFalling(game.At(490, 235));
            // The ball at (490, 235) connects up to the top row, so it is not falling.
            Assert.False(game.State.BallFallingSuccess);

            game.Place(Red, 465, 485);
            // The previous call left the flag false, so the list is emptied and the flag set back
            // to true before the lone placed ball is analysed.
            game.State.NeedFallList.Clear();
            game.State.BallFallingSuccess = true;
            game.Game.AnalyzeIfFalling(game.At(465, 485));
            Assert.True(game.State.BallFallingSuccess);

            // The freed ball's bonus is paid even when the neighbour looked at last still hangs.
            game.State.NeighbourList.AddRange(new[] { game.At(465, 485).Ball.UID, game.At(490, 235).Ball.UID });
            // The neighbours listed are the lone ball first and the hanging ball last.
            game.Game.DetectFallingBalls();
            Assert.Equal((int)Game1.BallStateList.FALLING, game.At(465, 485).Ball.State);
            // One fallen ball adds 20 points.
            Assert.Equal(20, game.State.Score);
        }

        [Fact]
        public void AShotThatSticksBesideAnotherBallIsScoredOnce()
        {
            using var game = new GameDriver();
            game.Play();
            // The two placed purples sit one slot apart on row 285.
            game.Place(Purple, 665, 285);
            game.Place(Purple, 715, 285);
            game.Loaded();
            game.Frames(2, Keys.Left);
            var shot = game.Shoot(Purple);

            // Worked out again, the stuck shot would move to the next free slot.
            Assert.Equal(new Vector2(615, 285), shot.Position);
            // The shot joins them as a third purple: 30 points and three explosions show it was
            // counted once.
            Assert.Equal(30, game.State.Score);
            Assert.Equal(3, game.Balls.Count(b => b.ObjectType == (int)Game1.SpriteType.EXPLOSION));
        }
    }
}
