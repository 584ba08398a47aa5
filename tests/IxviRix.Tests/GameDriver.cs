using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IxviRix;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxviRix.Tests
{
    /// <summary>
    /// Runs a real Game1 frame by frame and holds keys the way MonoGame's keyboard state reads
    /// them; reads the game's private lists by reflection.
    /// </summary>
    public sealed class GameDriver : IDisposable
    {
        static readonly MethodInfo SetKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static);

        public readonly Game1 Game;

        public GameDriver(int seed = 1)
        {
            Game1.randNums = new Random(seed);
            Game = new Game1();
            Frames(1);
        }

        public GameState State => Game.gameState;

        public void Frames(int count, params Keys[] keys)
        {
            SetKeys.Invoke(null, new object[] { new List<Keys>(keys) });
            for (int i = 0; i < count; i++)
            {
                Game.RunOneFrame();
            }
            SetKeys.Invoke(null, new object[] { new List<Keys>() });
        }

        public T Field<T>(string name) =>
            (T)typeof(Game1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);

        public List<Scene2DNode> Balls => Field<List<Scene2DNode>>("ball2DList");

        public List<Scene2DNode> BallsIn(Game1.BallStateList state) =>
            Balls.Where(b => b.ObjectType == (int)Game1.SpriteType.BALL && b.Ball.State == (int)state).ToList();

        public void Dispose() => Game.Dispose();
    }
}
