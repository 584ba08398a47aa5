using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxviRix
{
    /// <summary>
    /// Shared game data: level grids, score, launcher and the ball work lists.
    /// </summary>
    public class GameState
    {
        private int score;
        public int Score
        {
            get { return score; }
            set { score = value; }
        }
        /// <summary>
        /// Grids are indexed [row, column], with 8 columns per row.
        /// </summary>
        public string [,] Level1;//create a Level
        public string[,] Level2;//create a Level
        public int State;//define the state of the game
        public int Level;//define which is the level
        public bool NeedToManage; //boolean value to check if Balls need Management Neighbours and Seem Colors...
        public int NumBall; //integer value to count how many balls are in the grid
        public Launchers Launcher;
        /// <summary>
        /// A struct, so Launcher.field writes the stored value, but a copy taken from Launcher does
        /// not.
        /// </summary>
        public struct Launchers 
        {
            public bool IsLauncherLoaded;
            public float Angle; 
            public double StartTimerTime; 
            public double SecondsRemaining;
            public double TextSecondsMemory;
        }
        public Color BackGroundColorChange;
        public int LauncherTimeLapse;//variable to check if Autolauncher is on..
        public int NumberOfLaunch; //Limit of launch by levels
        /// <summary>
        /// Pixel offset added to the grid position on Y; each cell is BallWidth pixels wide, read
        /// from the ball texture's width when the content loads.
        /// </summary>
        public int OffSetLevelY = 0;//Offset for grid location
        public int BallWidth = 128;//Width/Height of the Balls
        public bool BallFallingSuccess = true;//boolean value used to provoc falling of balls
        public List<int> SameColorList;
        public List<int> NeighbourList;
        public List<int> NeedFallList;

        public GameState()
        {
            //Definition of Level
            Level1 = new string[4, 8];
            Level1[0, 0] = "RED";
            Level1[0, 1] = "RED";
            Level1[0, 2] = "YELLOW";
            Level1[0, 3] = "YELLOW";
            Level1[0, 4] = "BLUE";
            Level1[0, 5] = "BLUE";
            Level1[0, 6] = "GREEN";
            Level1[0, 7] = "GREEN";
            Level1[1, 0] = "RED";
            Level1[1, 1] = "RED";
            Level1[1, 2] = "YELLOW";
            Level1[1, 3] = "YELLOW";
            Level1[1, 4] = "BLUE";
            Level1[1, 5] = "BLUE";
            Level1[1, 6] = "GREEN";
            Level1[1, 7] = "NULL";
            Level1[2, 0] = "BLUE";
            Level1[2, 1] = "BLUE";
            Level1[2, 2] = "GREEN";
            Level1[2, 3] = "GREEN";
            Level1[2, 4] = "RED";
            Level1[2, 5] = "RED";
            Level1[2, 6] = "YELLOW";
            Level1[2, 7] = "YELLOW";
            Level1[3, 0] = "BLUE";
            Level1[3, 1] = "GREEN";
            Level1[3, 2] = "GREEN";
            Level1[3, 3] = "RED";
            Level1[3, 4] = "RED";
            Level1[3, 5] = "YELLOW";
            Level1[3, 6] = "YELLOW";
            Level1[3, 7] = "NULL";
            
            //Level2
            Level2 = new string[7, 8];
            Level2[0, 0] = "GREEN";
            Level2[0, 1] = "NULL";
            Level2[0, 2] = "NULL";
            Level2[0, 3] = "NULL";
            Level2[0, 4] = "NULL";
            Level2[0, 5] = "NULL";
            Level2[0, 6] = "NULL";
            Level2[0, 7] = "PURPLE";
            Level2[1, 0] = "RED";
            Level2[1, 1] = "GREEN";
            Level2[1, 2] = "PURPLE";
            Level2[1, 3] = "YELLOW";
            Level2[1, 4] = "RED";
            Level2[1, 5] = "GREEN";
            Level2[1, 6] = "BLUE";
            Level2[1, 7] = "NULL";
            Level2[2, 0] = "YELLOW";
            Level2[2, 1] = "NULL";
            Level2[2, 2] = "NULL";
            Level2[2, 3] = "NULL";
            Level2[2, 4] = "NULL";
            Level2[2, 5] = "NULL";
            Level2[2, 6] = "NULL";
            Level2[2, 7] = "YELLOW";
            Level2[3, 0] = "BLUE";
            Level2[3, 1] = "YELLOW";
            Level2[3, 2] = "PURPLE";
            Level2[3, 3] = "GREEN";
            Level2[3, 4] = "BLUE";
            Level2[3, 5] = "YELLOW";
            Level2[3, 6] = "PURPLE";
            Level2[3, 7] = "NULL";
            Level2[4, 0] = "NULL";
            Level2[4, 1] = "NULL";
            Level2[4, 2] = "NULL";
            Level2[4, 3] = "RED"; 
            Level2[4, 4] = "NULL";
            Level2[4, 5] = "NULL";
            Level2[4, 6] = "NULL";
            Level2[4, 7] = "NULL";
            Level2[5, 0] = "NULL";
            Level2[5, 1] = "NULL";
            Level2[5, 2] = "NULL";
            Level2[5, 3] = "GREEN";
            Level2[5, 4] = "NULL";
            Level2[5, 5] = "NULL";
            Level2[5, 6] = "NULL";
            Level2[5, 7] = "NULL";
            Level2[6, 0] = "NULL";
            Level2[6, 1] = "NULL";
            Level2[6, 2] = "NULL";
            Level2[6, 3] = "RED";
            Level2[6, 4] = "NULL";
            Level2[6, 5] = "NULL";
            Level2[6, 6] = "NULL";
            Level2[6, 7] = "NULL";

            // Starts at 7; the launcher timer is set from this value.
            LauncherTimeLapse = 7;
            SameColorList = new List<int>();
            NeighbourList = new List<int>();
            NeedFallList = new List<int>();
            score = 0;
            // The launcher starts empty. SecondsRemaining, Angle and the timers are left at 0.
            Launcher.IsLauncherLoaded = false;
        }
    }
}
