/*
 * Starts Game1 through GameDriver and checks what happens before play: the intro screen with its
 * song playing on repeat, and Enter laying out level one's 30 balls inside the table with no
 * score.
 */
using System.Linq;
using IxviRix;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace IxviRix.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartsOnTheIntroWithTheSongLooping()
        {
            using var game = new GameDriver();
            // Two frames are run before checking that the song is playing.
            game.Frames(2);

            Assert.Equal((int)Game1.StateList.INTROSCREEN, game.State.State);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            Assert.True(MediaPlayer.IsRepeating);
        }

        [Fact]
        public void EnterOnTheIntroLaysOutLevelOne()
        {
            using var game = new GameDriver();
            // Enter is held for both frames.
            game.Frames(2, Keys.Enter);

            Assert.Equal((int)Game1.StateList.PLAY, game.State.State);
            var table = game.BallsIn(Game1.BallStateList.FIXED);
            Assert.Equal(30, table.Count);
            // Every ball lies inside the table's x range of 440 to 840.
            Assert.All(table, b => Assert.InRange(b.Position.X, 440, 840));
            Assert.Equal(0, game.State.Score);
        }
    }
}
