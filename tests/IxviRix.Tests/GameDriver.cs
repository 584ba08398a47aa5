using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IxviRix;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxviRix.Tests
{
    /// <summary>
    /// Starts a real Game1 with RunOneFrame, then runs its Update and Draw one 60 Hz frame at a
    /// time on a game clock of its own, so that motion does not hang on the machine's speed.
    /// Holds keys the way MonoGame's keyboard state reads them; reads private lists by reflection.
    /// </summary>
    public sealed class GameDriver : IDisposable
    {
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        static readonly MethodInfo SetKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static);
        static readonly MethodInfo UpdateGame = typeof(Game1).GetMethod("Update", Hidden);
        static readonly MethodInfo DrawGame = typeof(Game1).GetMethod("Draw", Hidden);
        static readonly TimeSpan Frame = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        /// <summary>Colour codes of Ball.BallColor.</summary>
        public const int Red = 0, Purple = 3, Yellow = 4;

        public readonly Game1 Game;
        GameTime time = new GameTime();

        public GameDriver()
        {
            Game1.randNums = new Random(1);
            Game = new Game1();
            Game.RunOneFrame();
        }

        public GameState State => Game.gameState;

        public void Frames(int count, params Keys[] keys)
        {
            SetKeys.Invoke(null, new object[] { new List<Keys>(keys) });
            for (int i = 0; i < count; i++)
            {
                time = new GameTime(time.TotalGameTime + Frame, Frame);
                UpdateGame.Invoke(Game, new object[] { time });
                DrawGame.Invoke(Game, new object[] { time });
            }
            SetKeys.Invoke(null, new object[] { new List<Keys>() });
        }

        public T Field<T>(string name) =>
            (T)typeof(Game1).GetField(name, Hidden).GetValue(Game);

        public List<Scene2DNode> Balls => Field<List<Scene2DNode>>("ball2DList");

        public List<Scene2DNode> BallsIn(Game1.BallStateList state) =>
            Balls.Where(b => b.ObjectType == (int)Game1.SpriteType.BALL && b.Ball.State == (int)state).ToList();

        public void Play() => Frames(1, Keys.Enter);

        /// <summary>Runs frames until a ball waits on the launcher, and returns it.</summary>
        public Scene2DNode Loaded()
        {
            for (int i = 0; i < 300 && BallsIn(Game1.BallStateList.READYLAUNCH).Count == 0; i++)
            {
                Frames(1);
            }
            return BallsIn(Game1.BallStateList.READYLAUNCH).Single();
        }

        /// <summary>Fires the loaded ball with Up (in the given colour code, if any) and runs
        /// frames until it has stopped flying.</summary>
        public Scene2DNode Shoot(int? color = null)
        {
            Scene2DNode ball = Loaded();
            if (color != null)
            {
                ball.Ball.BallColor = color.Value;
            }
            Frames(1, Keys.Up);
            for (int i = 0; i < 200 && ball.Ball.State == (int)Game1.BallStateList.BULLET && State.State == (int)Game1.StateList.PLAY; i++)
            {
                Frames(1);
            }
            return ball;
        }

        /// <summary>Lays a fixed ball on the table through the game's own SetBall.</summary>
        public void Place(int color, float x, float y) =>
            typeof(Game1).GetMethod("SetBall", Hidden).Invoke(Game, new object[] { color, new Vector2(x, y) });

        public Scene2DNode At(float x, float y) =>
            Balls.SingleOrDefault(b => b.ObjectType == (int)Game1.SpriteType.BALL && b.Position == new Vector2(x, y));

        public void Dispose() => Game.Dispose();
    }
}
