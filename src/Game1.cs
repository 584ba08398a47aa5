/*
 * Runs a puzzle game in which a launcher at the bottom fires coloured balls up into a staggered
 * grid. A ball that reaches the top or touches a fixed ball snaps to the nearest free slot; three
 * or more touching balls of one colour then burst, and any group they were holding up falls for a
 * bonus. Update only pans and clamps the 2D camera, while all game logic runs inside Draw, which
 * updates and then draws each node of node2DList, ball2DList and textNodeList in one pass. The
 * matching methods pass results to one another through gameState's SameColorList, NeighbourList
 * and NeedFallList, so they must be called in the order the bullet code uses. Each removal of a
 * sprite or ball in Draw calls ManageGameState, which moves from level one to level two and then
 * to the win screen once no FIXED ball remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace IxviRix
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {

        /// <summary>
        /// One shared generator picks the launcher ball colours, the background target tints and
        /// the intro balls' colours.
        /// </summary>
        public static Random randNums = new Random();

        /// <summary>
        /// Holds what the matching, launching and level code share between frames: score, level,
        /// launch count, the downward level offset, the launcher timer and the three UID lists
        /// filled when a ball sticks.
        /// </summary>
        public GameState gameState = new GameState();
        
        private const float JUMP_STRENGTH = -15;

        private const float GRAVITY = 0.5f;

        /// <summary>
        /// Stored in gameState.State as an int. INTROSCREEN shows the spinning balls and PLAY runs
        /// the board. WIN and GAMEOVER stop ball updates and fade in an end screen until Enter
        /// calls ResetGame.
        /// </summary>
        public enum StateList
        {
            INTROSCREEN,
            PLAY,
            WIN,
            GAMEOVER
        }

        /// <summary>
        /// LEVEL1 is 0, which matches the gameState.Level = 0 set in Initialize; Draw uses the
        /// level to hide the other level's title and tile sprites.
        /// </summary>
        public enum LevelList
        {
            LEVEL1,
            LEVEL2
        }

        /// <summary>
        /// A launcher ball moves through WAITPREPARE, PREPARE (rolling to the launcher),
        /// READYLAUNCH and BULLET, then becomes FIXED when it snaps into the grid. Level balls
        /// start as FIXED, and FIXED balls cut off from the top become FALLING.
        /// </summary>
        public enum BallStateList
        {

            WAITPREPARE,
            PREPARE,
            READYLAUNCH,
            BULLET,
            FIXED,
            FALLING
        }

        //Different SpriteTypes
        public enum SpriteType
        {
            BACKGROUND,
            SHOOTINGAREA,
            GRID,
            LAUNCHER,
            BALL,
            EXPLOSION,
            LEVEL1TILE,
            LEVEL2TILE,
            LEVEL1TEXT,
            LEVEL2TEXT,
            REDBAR,
            YOUWIN,
            GAMEOVER,
            INTROSCREEN
        }

        //Different TextTypes
        public enum TextType
        {
            POINTS,
            BONUS,
            COMBO,
            STATIC,
            SCORETOTAL,
            FINALSCORE
        }

        /// <summary>
        /// Update3DNode gives behaviour only to PLANET, which it spins.
        /// </summary>
        public enum ModelType
        {
            PLANET,
            SHIP
        }

        #region Declarations

        GraphicsDeviceManager graphics;
        //Contains a list of objects in the scene.
        List<Scene2DNode> node2DList;
        /// <summary>
        /// Holds every ball in any state and also the explosion sprites; the matching code filters
        /// on ObjectType BALL and state FIXED, and finds balls by Ball.UID rather than by index.
        /// </summary>
        List<Scene2DNode> ball2DList;
        List<Scene3DNode> node3DList;
        /// <summary>
        /// Holds the score label, the running total, the floating score popups and the launcher
        /// countdown; only POINTS entries fade out and get removed.
        /// </summary>
        List<TextNode> textNodeList;

        //Balls of the intro screen animation
        private List<Scene2DNode> animationBallList = new List<Scene2DNode>();

        //2D Camera
        Camera2D camera2d;
        //3D Camera
        Camera3D camera3d;

        //Object used to draw the models used.
        SpriteBatch spriteBatch;

        //Used for the 2D camera.
        int maxSpriteNum;
        /// <summary>
        /// Set to the viewport size in Initialize, so the world is exactly one screen and
        /// CapCameraPosition's upper limits come out as zero.
        /// </summary>
        int worldWidth;
        int worldHeight;

        //Used for switching values(for shaking)
        bool OffsetSwitchValue = false;
        /// <summary>
        /// Total game milliseconds at the last shake flip; Draw flips OffsetSwitchValue at most
        /// once per 100 ms.
        /// </summary>
        double TimerOffsetSwitch;

        //Textures!
        Texture2D launcherTexture;
        Texture2D backgroundTexture;
        Texture2D redBallTexture;
        Texture2D greenBallTexture;
        Texture2D blueBallTexture;
        Texture2D purpleBallTexture;
        Texture2D yellowBallTexture;
        Texture2D explosionTexture;
        Texture2D shootingAreaTexture;
        Texture2D gridTexture;
        Texture2D level1TileTexture;
        Texture2D level2TileTexture;
        Texture2D level1TextTexture;
        Texture2D level2TextTexture;
        Texture2D redBarTexture;
        Texture2D youWinTexture;
        Texture2D gameOverTexture;
        Texture2D introScreenTexture;

        /// <summary>
        /// Both end-screen overlays start fully transparent. Draw raises their alpha while in WIN
        /// or GAMEOVER, and ResetGame sets it back to 0.
        /// </summary>
        Scene2DNode YouWinNode;
        Scene2DNode GameOverNode;

        /// <summary>
        /// Its text is rebuilt from the score on every frame the end screen shows.
        /// </summary>
        TextNode FinalScore;

        Scene2DNode IntroScreen;

        //2DSounds and music
        Song SoundMainMusic;
        SoundEffect SoundExplosion;
        SoundEffect SoundShooting;

        #endregion Declarations

        /// <summary>
        /// Asks for a 1280x720 back buffer; the play-field walls at x 440 and 840 used by the ball
        /// code sit 200 pixels either side of the centre of that width.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            //Create a new SpriteBatch, which can be used to draw textures
            spriteBatch  = new SpriteBatch(graphics.GraphicsDevice);

            //Initializes a 2D Camera
            camera2d = new Camera2D(spriteBatch);

            //Initializes a 3D camera
            camera3d = new Camera3D(graphics.GraphicsDevice.Viewport.AspectRatio);

            //Override the camera's to have a better view.
            camera2d.Position = new Vector2(0, 0);
            camera3d.Position = new Vector3(0,50, 500);

            //Creating a list of nodes
            node2DList = new List<Scene2DNode>();
            ball2DList = new List<Scene2DNode>();
            textNodeList = new List<TextNode>();

            #region Initializing All Textures

            launcherTexture = Content.Load<Texture2D>("launcher");
            backgroundTexture = Content.Load<Texture2D>("background");
            shootingAreaTexture = Content.Load<Texture2D>("shootingarea");
            redBallTexture = Content.Load<Texture2D>("redball");
            greenBallTexture = Content.Load<Texture2D>("greenball");
            blueBallTexture = Content.Load<Texture2D>("blueball");
            purpleBallTexture = Content.Load<Texture2D>("purpleball");
            yellowBallTexture = Content.Load<Texture2D>("yellowball");
            explosionTexture = Content.Load<Texture2D>("explosionanimation");
            gridTexture = Content.Load<Texture2D>("grid");
            level1TileTexture= Content.Load<Texture2D>("level1tile");
            level2TileTexture= Content.Load<Texture2D>("level2tile");
            level1TextTexture= Content.Load<Texture2D>("level1");
            level2TextTexture = Content.Load<Texture2D>("level2");
            redBarTexture = Content.Load<Texture2D>("redbar");
            youWinTexture = Content.Load<Texture2D>("youwin");
            gameOverTexture = Content.Load<Texture2D>("gameover");
            introScreenTexture = Content.Load<Texture2D>("introscreen");

            #endregion Initializing All Textures
   
            // BallWidth drives every grid position, the level drop step and the snap search, so it
            // must be set before PopulateLevel runs below.
            gameState.BallWidth = redBallTexture.Width;

            SoundMainMusic = Content.Load<Song>("light_speed");
            SoundShooting = Content.Load<SoundEffect>("lazer_cannon");
            SoundExplosion = Content.Load<SoundEffect>("impact");

            //Play MainMusic, Repeat it forever
            MediaPlayer.Play(SoundMainMusic);
            MediaPlayer.IsRepeating = true;
            
            //Declaring world height and world width based on screen's size.
            worldWidth = graphics.GraphicsDevice.Viewport.Width;
            worldHeight = graphics.GraphicsDevice.Viewport.Height;

            IntroScreen = new Scene2DNode(introScreenTexture,new Vector2(worldWidth/2,worldHeight/2),(int)SpriteType.INTROSCREEN);

            textNodeList.Add(new TextNode("Score:", Content.Load<SpriteFont>("score"), new Vector2(worldWidth / 2 + 200, 0f), new Color(255, 0, 0, 255),(int)TextType.STATIC));
            // UpdateTextNode rewrites this SCORETOTAL text from gameState.Score every frame, so
            // the value given here is only the starting text.
            textNodeList.Add(new TextNode(gameState.Score.ToString(), Content.Load<SpriteFont>("score"), new Vector2(worldWidth / 2 + 350, 0f), new Color(255, 0, 0, 255),(int)TextType.SCORETOTAL));

            // At the preferred 1280x720 this puts the final score near (465, 576), below the
            // middle of the end screen.
            FinalScore = new TextNode("", Content.Load<SpriteFont>("score"), new Vector2(worldWidth/ 2.75f,worldHeight / 1.25f), new Color(255, 255, 255, 255),(int)TextType.FINALSCORE);

            node3DList = new List<Scene3DNode>();

            gameState.Level = 0;

            // Level balls are placed before PrepareBall so the first launcher ball can take its
            // colour from the FIXED balls already on the board.
            PopulateLevel(gameState.Level1);
            PrepareBall();

            // Draw walks node2DList from the last entry to the first. The launcher, added first,
            // is therefore drawn on top, and the background, added last, is drawn beneath
            // everything, so new sprites must be added with that order in mind.
            node2DList.Add(new Scene2DNode(launcherTexture,new Vector2(worldWidth/2 ,(worldHeight/1.1f - launcherTexture.Height/2)),(int)SpriteType.LAUNCHER, Color.White, MathHelper.ToRadians(270),new Vector2(1,1)));
            // Shots read their direction from gameState.Launcher.Angle, which the Left and Right
            // keys update only while turning, so it has to match the sprite's starting 270
            // degrees; at that angle a shot goes straight up.
            gameState.Launcher.Angle = MathHelper.ToRadians(270);

            YouWinNode = new Scene2DNode(youWinTexture, new Vector2(worldWidth / 2, worldHeight / 2), (int)SpriteType.YOUWIN, new Color(255, 255, 255, 0),new Vector2(1,1));
            GameOverNode = new Scene2DNode(gameOverTexture, new Vector2(worldWidth / 2, worldHeight / 2), (int)SpriteType.GAMEOVER, new Color(255, 255, 255, 0), new Vector2(1, 1));

            node2DList.Add(new Scene2DNode(gridTexture, new Vector2(worldWidth / 2, worldHeight / 2), (int)SpriteType.GRID));
            node2DList.Add(new Scene2DNode(level1TextTexture, new Vector2(worldWidth / 2, level1TextTexture.Height/2), (int)SpriteType.LEVEL1TEXT));
            node2DList.Add(new Scene2DNode(level2TextTexture, new Vector2(worldWidth / 2, level2TextTexture.Height/2), (int)SpriteType.LEVEL2TEXT));
            // Drawn half transparent with alpha 128; the NonPremultiplied blend set in Draw treats
            // that alpha as straight alpha.
            node2DList.Add(new Scene2DNode(redBarTexture, new Vector2(worldWidth / 2, 635), (int)SpriteType.REDBAR,new Color(255,255,255,128),new Vector2(1,1)));
            node2DList.Add(new Scene2DNode(level1TileTexture, new Vector2(worldWidth / 2, worldHeight / 2), (int)SpriteType.LEVEL1TILE));
            node2DList.Add(new Scene2DNode(level2TileTexture, new Vector2(worldWidth / 2, worldHeight / 2), (int)SpriteType.LEVEL2TILE));
            node2DList.Add(new Scene2DNode(shootingAreaTexture, new Vector2(worldWidth / 2, worldHeight / 2), (int)SpriteType.SHOOTINGAREA));
            // Starts tinted (0, 255, 255); Update2DNode then moves this tint one step per channel
            // each frame toward BackGroundColorChange.
            node2DList.Add(new Scene2DNode(backgroundTexture, new Vector2(worldWidth / 2, worldHeight / 2),(int)SpriteType.BACKGROUND,new Color(0,255,255,255),new Vector2(1,1)));

            // First target tint for the background drift; a new random target is picked each time
            // the background reaches the current one.
            gameState.BackGroundColorChange = new Color(randNums.Next(0, 256), randNums.Next(0, 256), randNums.Next(0, 256));
            
            // The level and the first launcher ball already exist, but Draw leaves them untouched
            // until Enter switches the state to PLAY.
            gameState.State = (int)StateList.INTROSCREEN;
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(graphics.GraphicsDevice);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Clamping comes after moving so that keys cannot push the view past the world edge
            // within a frame.
            MoveCamera();
            CapCameraPosition();       
            base.Update(gameTime);
        }

        /// <summary>
        /// Queues the next launcher ball in WAITPREPARE at x = worldWidth/2.5, left of the
        /// launcher, where it waits until the launcher is empty. Its colour is drawn from 0 to 4
        /// and drawn again until it matches a colour still FIXED on the board, so the ball shares a
        /// colour with some fixed ball whenever one exists.
        /// </summary>
        private void PrepareBall()
        {
            int ballcolor;
            List<int> ColorAvailable = new List<int>();

            // ColorAvailable collects each distinct colour among the FIXED balls, with no repeats.
            for (int i = 0; i <= ball2DList.Count - 1; i++)
            {
                if (ball2DList[i].ObjectType == (int)SpriteType.BALL && ball2DList[i].Ball.State == (int)BallStateList.FIXED)
                {
                    if (!ColorAvailable.Exists(c => c == ball2DList[i].Ball.BallColor))
                    {
                        ColorAvailable.Add(ball2DList[i].Ball.BallColor);
                    }
                }
            }

            ballcolor = randNums.Next(0, 5);
            // The loop ends once the colour is in ColorAvailable; the second condition lets a
            // board with no FIXED ball accept the first colour drawn instead of looping forever.
            while (!ColorAvailable.Exists(c => c == ballcolor) && ball2DList.Exists(b => b.Ball.State == (int)BallStateList.FIXED))
            {
                ballcolor = randNums.Next(0, 5);
            }

                Texture2D textureRep = null;

                // 0 red, 1 green, 2 blue, 3 purple, 4 yellow; SetBall, PopulateLevel, GetBallColor
                // and the intro animation use the same numbering.
                switch (ballcolor)
                {
                    case 0:
                        textureRep = redBallTexture;
                        break;
                    case 1:
                        textureRep = greenBallTexture;
                        break;
                    case 2:
                        textureRep = blueBallTexture;
                        break;
                    case 3:
                        textureRep = purpleBallTexture;
                        break;
                    case 4:
                        textureRep = yellowBallTexture;
                        break;
                    default:
                        break;
                }

                // At 1280 wide the ball starts at x 512 and PREPARE rolls it right to the launcher
                // at x 640; the y value puts its bottom edge at worldHeight/1.09.
                Scene2DNode ball = new Scene2DNode(textureRep, new Vector2((worldWidth / 2.5f), (worldHeight / 1.09f - textureRep.Height / 2)), (int)SpriteType.BALL, Color.White,0,new Vector2(1,1));
                ball.Ball.BallColor = ballcolor;
                ball.Ball.State = (int)BallStateList.WAITPREPARE;
                // NumBall is incremented for every ball and ResetGame does not reset it, so each
                // ball gets a UID no other ball has; GetNeighbours and DetectFallingBalls rely on
                // this when they look balls up with Single.
                gameState.NumBall++;
                ball.Ball.UID = gameState.NumBall;

                ball2DList.Add(ball);
        }

        /// <summary>
        /// Places a level ball at a given grid position directly in FIXED state, using the same
        /// colour numbering and UID counter as PrepareBall.
        /// </summary>
        private void SetBall(int ballcolor,Vector2 position)
        {
            Texture2D textureRep = null;

            switch (ballcolor)
            {
                case 0:
                    textureRep = redBallTexture;
                    break;
                case 1:
                    textureRep = greenBallTexture;
                    break;
                case 2:
                    textureRep = blueBallTexture;
                    break;
                case 3:
                    textureRep = purpleBallTexture;
                    break;
                case 4:
                    textureRep = yellowBallTexture;
                    break;
                default:
                    break;
            }

            Scene2DNode ball = new Scene2DNode(textureRep, position, (int)SpriteType.BALL, Color.White,0,new Vector2(1,1));
            ball.Ball.BallColor = ballcolor;
            ball.Ball.State = (int)BallStateList.FIXED;
            gameState.NumBall++;
            ball.Ball.UID = gameState.NumBall;

            ball2DList.Add(ball);
        }

        /// <summary>
        /// Reads a level layout row by row. rows starts at 7 and var at true, and both flip before
        /// each row, so row 0 gets 8 slots, row 1 gets 7, row 2 gets 8 again, and so on. Each
        /// layout row therefore needs at least 8 columns, and "NULL" leaves a slot empty.
        /// </summary>
        private void PopulateLevel(string[,] Level)
        {
            int rows = 7;
            bool var = true;
            Vector2 position = new Vector2();

            for (int i = 0; i < Level.GetLength(0); i++)
            {
                var = !var;

                if (var == true)
                {
                    rows--;
                }
                else
                {
                    rows++;
                }

                for (int j = 0; j < rows; j++)
                {
                    int ballcolor = 0;
                    // A string other than "NULL" and the five colour names keeps the default 0 and
                    // becomes red.
                    if (Level[i, j] != "NULL")
                    {
                        if (Level[i, j] == "RED")
                        {
                            ballcolor = 0;
                        }
                        if (Level[i, j] == "GREEN")
                        {
                            ballcolor = 1;
                        }
                        if (Level[i, j] == "BLUE")
                        {
                            ballcolor = 2;
                        }
                        if (Level[i, j] == "PURPLE")
                        {
                            ballcolor = 3;
                        }
                        if (Level[i, j] == "YELLOW")
                        {
                            ballcolor = 4;
                        }

                        if (rows == 8)
                        {
                            // With a ball width of 50, for example, slot j of an 8-slot row sits
                            // at x = 465 + 50j, so the slots run from 465 to 815 inside the 440 to
                            // 840 field, and row i sits at y = 85 + 50i.
                            position = new Vector2(440 + (j * gameState.BallWidth) + (gameState.BallWidth / 2), 60 + (i * gameState.BallWidth) + (gameState.BallWidth / 2));
                            SetBall(ballcolor, position);
                        }
                        if (rows == 7)
                        {
                            // 7-slot rows gain another half width: with a width of 50, x = 490 +
                            // 50j, halfway between the slots of the rows above and below.
                            position = new Vector2(440 + (gameState.BallWidth / 2) + (j * gameState.BallWidth) + (gameState.BallWidth / 2), 60 + (i * gameState.BallWidth) + (gameState.BallWidth / 2));
                            SetBall(ballcolor, position);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the colour index to an opaque tint for score popups and explosions; any other value
        /// gives white.
        /// </summary>
        public Color GetBallColor(Scene2DNode node)
        {

            switch (node.Ball.BallColor)
            {

                case 0:
                    return Color.Red;
                case 1:
                    return Color.Green;
                case 2:
                    return Color.Blue;
                case 3:
                    return Color.Purple;
                case 4:
                    return Color.Yellow;
                default:
                    return Color.White;
            }
        }

        /// <summary>
        /// POINTS popups rise with growing speed and lose 5 alpha per frame. Every POINTS node made
        /// in this file starts at alpha 255, so its byte alpha lands on exactly 0 after 51 frames;
        /// the node is then deactivated, and Draw removes it.
        /// </summary>
        private void UpdateTextNode(TextNode Node, GameTime gameTime)
        {
            if (Node.ObjectType == (int)TextType.POINTS)
            {
                if (Node.ColorValue.A > 0)
                {
                    float milliseconds = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    // Speed gains -0.0001 per millisecond each frame, and the position moves by
                    // speed times frame time, so a popup rises slowly at first and then faster.
                    Node.Speed += new Vector2(0, -0.0001f * milliseconds);
                    Node.Position += new Vector2(0, Node.Speed.Y * milliseconds);

                    byte alpha;

                    alpha = Node.ColorValue.A;
                    alpha -= 5;

                    Node.ColorValue = new Color((int)Node.ColorValue.R, (int)Node.ColorValue.G, (int)Node.ColorValue.B, (int)alpha);

                }
                else
                {
                    Node.Active = false;
                }
            }

            if(Node.ObjectType==(int)TextType.SCORETOTAL)
            {
                // The total follows the score every frame without anything else having to update
                // the label.
                Node.Text = gameState.Score.ToString();
            }

        }

        /// <summary>
        /// Spins PLANET models by 0.01 degrees per millisecond, which is 10 degrees a second at any
        /// frame rate.
        /// </summary>
        private void Update3DNode(Scene3DNode Node, GameTime gameTime)
        {
            if (Node.ObjectType == (int)ModelType.PLANET)
            {
                float milliseconds = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                Node.Rotation += milliseconds * MathHelper.ToRadians(0.01f);
            }
        }

        /// <summary>
        /// Rebuilds the same staggered 12-row grid as PopulateLevel, moved down by OffSetLevelY,
        /// and snaps a ball to the nearest slot. This must stay in step with the layout in
        /// PopulateLevel, or snapped balls will not line up with the placed ones. A slot that a
        /// FIXED ball holds is skipped: balls sit exactly on slot positions, so comparing positions
        /// tells which slots are held.
        /// </summary>
        public Vector2 GetClosestGridPosition(Vector2 ballposition)
        {
            int rows = 7;
            bool var = true;
            Vector2 position = new Vector2();

            List<Vector2> Grid = new List<Vector2>();

            // Twelve rows are always searched, whatever the level's own row count, so a ball can
            // snap below the deepest placed row.
            for (int i = 0; i < 12; i++)
            {
                var = !var;

                if (var == true)
                {
                    rows--;
                }
                else
                {
                    rows++;
                }

                for (int j = 0; j < rows; j++)
                {
                    if (rows == 8)
                    {
                        position = new Vector2(440 + (j * gameState.BallWidth) + (gameState.BallWidth / 2), gameState.OffSetLevelY + 60 + (i * gameState.BallWidth) + (gameState.BallWidth / 2));
                        Grid.Add(position);
                    }
                    if (rows == 7)
                    {
                        position = new Vector2(440 + (gameState.BallWidth / 2) + (j * gameState.BallWidth) + (gameState.BallWidth / 2), gameState.OffSetLevelY + 60 + (i * gameState.BallWidth) + (gameState.BallWidth / 2));
                        Grid.Add(position);
                    }
                }
            }

            Vector2 closestposition = new Vector2();
            // 1000 acts as the search radius; if no free slot lies within it, the method returns
            // Vector2.Zero.
            float closestdistance = 1000;

            foreach (Vector2 b in Grid)
            {
                if (Vector2.Distance(b, ballposition) < closestdistance && !ball2DList.Exists(n => n.Ball.State == (int)BallStateList.FIXED && n.Position == b))
                {
                    closestdistance = Vector2.Distance(b, ballposition);
                    closestposition = b;
                }
            }

            return closestposition;
        }

        /// <summary>
        /// Depth-first flood fill that collects in gameState.SameColorList the UIDs of the given
        /// ball and of every FIXED ball linked to it by a chain of touching same-coloured balls.
        /// The caller clears the list first. A UID already in the list is not visited again, which
        /// ends the recursion, and the count includes the starting ball, so 3 means the shot ball
        /// plus two matches.
        /// </summary>
        public void AnalyzeGrid(Scene2DNode node)
        {

            if (!gameState.SameColorList.Exists(d => d == node.Ball.UID))
            {
                gameState.SameColorList.Add(node.Ball.UID);
            }

            for (int i = 0; i <= ball2DList.Count - 1; i++)
            {
                if (ball2DList[i].ObjectType == (int)SpriteType.BALL && ball2DList[i].Ball.State == (int)BallStateList.FIXED)
                {
                    // All the grid searches use 75 pixels as the touch test. With a ball width of
                    // 50, same-row neighbours are 50 apart and diagonal ones about 56, while the
                    // next slot over is 100, so only direct neighbours count.
                    if (Vector2.Distance(node.Position, ball2DList[i].Position) < 75)
                    {
                        if (node.Ball.UID != ball2DList[i].Ball.UID)
                        {
                            if (node.Ball.BallColor == ball2DList[i].Ball.BallColor)
                            {
                                if (!gameState.SameColorList.Exists(d => d == ball2DList[i].Ball.UID))
                                {
                                    gameState.SameColorList.Add(ball2DList[i].Ball.UID);

                                    AnalyzeGrid(ball2DList[i]);
                                }
                            }
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Bursts the matched cluster. Each FIXED ball whose UID is in SameColorList is
        /// deactivated, adds 10 to the score with a popup in its colour, and leaves an explosion
        /// sprite in ball2DList. The burst balls stay in the list, still FIXED, until Draw removes
        /// inactive nodes.
        /// </summary>
        public void DeleteBalls()
        {
            if (gameState.SameColorList.Count >= 3)
            {

                for (int i = 0; i <= ball2DList.Count - 1; i++)
                {
                    if (ball2DList[i].ObjectType == (int)SpriteType.BALL && ball2DList[i].Ball.State == (int)BallStateList.FIXED)
                    {

                        if (gameState.SameColorList.Exists(d => d == ball2DList[i].Ball.UID))
                        {
                            ball2DList[i].Active = false;
                            textNodeList.Add(new TextNode("+10", Content.Load<SpriteFont>("points"), new Vector2(ball2DList[i].Position.X - 25, ball2DList[i].Position.Y - 25), GetBallColor(ball2DList[i]),(int)TextType.POINTS));
                            gameState.Score += 10;
                            // The explosion is appended while the loop runs; the bound is read
                            // again on each pass, so the loop reaches it but skips it on the BALL
                            // type check. Animation (5, 5) and speed 50 mean a 5x5 sheet stepped
                            // every 50 ms.
                            ball2DList.Add(new Scene2DNode(explosionTexture, new Vector2(ball2DList[i].Position.X, ball2DList[i].Position.Y), (int)SpriteType.EXPLOSION, GetBallColor(ball2DList[i]), 0, new Vector2(1, 1), new Vector2(5, 5), 50));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Lists in NeighbourList every FIXED ball outside the cluster that touches a cluster ball.
        /// A ball touching two cluster balls is listed twice, and DetectFallingBalls copes with the
        /// repeats.
        /// </summary>
        public void GetNeighbours()
        {

            for (int i = 0; i <= gameState.SameColorList.Count - 1; i++)
            {
                // Single throws unless exactly one node has the UID, which holds because UIDs come
                // from the ever-growing NumBall.
                Scene2DNode BallSameColor = ball2DList.Single(b => b.Ball.UID == gameState.SameColorList[i]);

                for (int j = 0; j <= ball2DList.Count - 1; j++)
                {
                    if (ball2DList[j].ObjectType == (int)SpriteType.BALL && ball2DList[j].Ball.State == (int)BallStateList.FIXED)
                    {
                        if (!gameState.SameColorList.Exists(b => b == ball2DList[j].Ball.UID))
                        {
                            if (Vector2.Distance(BallSameColor.Position, ball2DList[j].Position) < 75)
                            {
                                gameState.NeighbourList.Add(ball2DList[j].Ball.UID);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each neighbour of the burst cluster, floods out through touching FIXED balls,
        /// leaving the cluster out, and marks the whole group FALLING if no ball in it sits in the
        /// top row.
        /// </summary>
        public void DetectFallingBalls()
        {
            Scene2DNode bonusBall = null;
            int CountBonus = 0;

            for (int i = 0; i <= gameState.NeighbourList.Count - 1; i++)
            {
                // NeedFallList belongs to one neighbour's flood, so it is emptied before each one;
                // BallFallingSuccess starts true, and AnalyzeIfFalling sets it false when the
                // group reaches the top.
                gameState.NeedFallList.Clear();

                Scene2DNode ball = ball2DList.Single(b => b.Ball.UID == gameState.NeighbourList[i]);

                gameState.BallFallingSuccess = true;

                // A neighbour already set falling by an earlier cluster is not searched again, so
                // it adds nothing more to the bonus.
                if (ball.Ball.State != (int)BallStateList.FALLING)
                {
                    AnalyzeIfFalling(ball);
                }

                if (gameState.BallFallingSuccess)
                {
                    for (int j = 0; j <= gameState.NeedFallList.Count - 1; j++)
                    {
                        bonusBall = ball2DList.Single(b => b.Ball.UID == gameState.NeedFallList[j]);

                        bonusBall.Ball.State = (int)BallStateList.FALLING;
                    }

                    CountBonus += gameState.NeedFallList.Count;
                }
            }

            // CountBonus holds only clusters that fell, whichever neighbour came last.
            if (CountBonus != 0)
            {
                // Bonus is 2 to the power of the balls dropped, times 10: 1 ball gives 20, 3 give
                // 80, 5 give 320.
                int ScoreFalling = (int)Math.Pow(2, CountBonus) * 10;

                // bonusBall is the last ball marked FALLING, so the popup shows over it; a count
                // above zero means at least one ball was marked, so it is set here.
                textNodeList.Add(new TextNode("+" + ScoreFalling.ToString(), Content.Load<SpriteFont>("bonuspoints"), new Vector2(bonusBall.Position.X - 25, bonusBall.Position.Y - 25),new Color(255,255,255,255),(int)TextType.POINTS));

                gameState.Score += ScoreFalling;
            }
        }

        /// <summary>
        /// Recursive flood that adds the node, and every touching FIXED ball not yet found and not
        /// in SameColorList, to NeedFallList. A centre above y 90 + OffSetLevelY means the top row
        /// and keeps the group up: with a ball width of 50 the top row's centres sit at 85 + offset
        /// and the next row's at 135. Cluster balls are still FIXED when this runs, so the
        /// SameColorList check is what keeps them out.
        /// </summary>
        public void AnalyzeIfFalling(Scene2DNode node)
        {
            if (!gameState.NeedFallList.Exists(d => d == node.Ball.UID))
            {
                gameState.NeedFallList.Add(node.Ball.UID);
            }

            if (node.Position.Y < 90 + gameState.OffSetLevelY)
            {
                gameState.BallFallingSuccess = false;
            }

            for (int i = 0; i <= ball2DList.Count - 1; i++)
            {
                if (ball2DList[i].ObjectType == (int)SpriteType.BALL && ball2DList[i].Ball.State == (int)BallStateList.FIXED)
                {
                    if (Vector2.Distance(node.Position, ball2DList[i].Position) < 75)
                    {
                        if (node.Ball.UID != ball2DList[i].Ball.UID)
                        {
                            if (!gameState.NeedFallList.Exists(d => d == ball2DList[i].Ball.UID))
                            {
                                if (!gameState.SameColorList.Exists(d => d == ball2DList[i].Ball.UID))
                                {
                                    gameState.NeedFallList.Add(ball2DList[i].Ball.UID);

                                    if (ball2DList[i].Position.Y < 90 + gameState.OffSetLevelY)
                                    {
                                        gameState.BallFallingSuccess = false;
                                    }

                                    AnalyzeIfFalling(ball2DList[i]);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks only FIXED balls, so bullets, falling balls and the waiting launcher balls never
        /// keep a level going.
        /// </summary>
        public void ManageGameState()
        {
            if (gameState.Level == (int)LevelList.LEVEL1)
            {

                if (!ball2DList.Exists(b => b.Ball.State == (int)BallStateList.FIXED))
                {

                    gameState.OffSetLevelY = 0;
                    gameState.NumberOfLaunch = 0;
                    gameState.Launcher.SecondsRemaining = 7;
                    gameState.Level = (int)LevelList.LEVEL2;
                    // Level two is placed before the LEVEL2 check below runs in this same call;
                    // that check would otherwise find no FIXED ball and declare a win at once.
                    PopulateLevel(gameState.Level2);
                    node2DList.Add(new Scene2DNode(youWinTexture, new Vector2(worldWidth / 2, worldHeight / 2), (int)SpriteType.YOUWIN));
                }
            }

            if (gameState.Level == (int)LevelList.LEVEL2)
            {
                if (!ball2DList.Exists(b => b.Ball.State == (int)BallStateList.FIXED))
                {
                    gameState.State = (int)StateList.WIN;
                }
            }
        }

        /// <summary>
        /// Restores a level-one board for a new round from WIN or GAMEOVER. The balls are cleared
        /// and rebuilt, and score, launch count, level offset and launcher timer go back to their
        /// start values. The end overlays return to transparent so they can fade in again.
        /// </summary>
        public void ResetGame()
        {
            ball2DList.Clear();
            // The new PREPARE ball made below rolls to the launcher only while this flag is false;
            // a leftover true would leave it waiting.
            gameState.Launcher.IsLauncherLoaded = false;
            gameState.Level = (int)LevelList.LEVEL1;
            PopulateLevel(gameState.Level1);
            PrepareBall();

            gameState.State = (int)StateList.PLAY;
            gameState.Score = 0;
            gameState.Launcher.SecondsRemaining = 7;
            gameState.OffSetLevelY = 0;
            gameState.NumberOfLaunch = 0;

            YouWinNode.Color = new Color(255, 255, 255, 0);
            GameOverNode.Color = new Color(255, 255, 255, 0);

        }

        /// <summary>
        /// Per-frame logic for one sprite or ball, chosen by ObjectType and, for balls, by
        /// Ball.State. Draw calls it for each node in node2DList and, outside WIN and GAMEOVER, for
        /// each entry in ball2DList. deltaTime is the frame time in whole milliseconds, and the
        /// speeds below are per millisecond.
        /// </summary>
        private void Update2DNode(Scene2DNode Node, GameTime gameTime)
        {
            int deltaTime = gameTime.ElapsedGameTime.Milliseconds;

            // The Enter check sits here, so during WIN and GAMEOVER it runs through the node2DList
            // pass, which still calls this method while the ball pass is skipped. After the first
            // reset the state is PLAY, so the other nodes in the same frame do not reset again.
            if (gameState.State == (int)StateList.WIN)
            {
                KeyboardState newState = Keyboard.GetState();
                if (newState.IsKeyDown(Keys.Enter))
                {
                    ResetGame();
                }
            }

            if (gameState.State == (int)StateList.GAMEOVER)
            {
                KeyboardState newState = Keyboard.GetState();
                if (newState.IsKeyDown(Keys.Enter))
                {
                    ResetGame();
                }
            }

            #region GridImage

            if (Node.ObjectType == (int)SpriteType.LEVEL1TEXT)
            {
                // Each level title takes the complement of the background's current tint; a
                // background of (0, 255, 255), for example, gives red (255, 0, 0).
                Color TempColor = node2DList.Single(c => c.ObjectType == (int)SpriteType.BACKGROUND).Color;

                TempColor = new Color(255 - TempColor.R, 255 - TempColor.G, 255 - TempColor.B);
                Node.Color = TempColor;
            }

            if (Node.ObjectType == (int)SpriteType.LEVEL2TEXT)
            {
                Color TempColor = node2DList.Single(c => c.ObjectType == (int)SpriteType.BACKGROUND).Color;

                TempColor = new Color(255 - TempColor.R, 255 - TempColor.G, 255 - TempColor.B);
                Node.Color = TempColor;
            }

            if (Node.ObjectType == (int)SpriteType.GRID)
            {

                // Integer arithmetic makes the height OffSetLevelY minus one, so the shown strip
                // of the grid image grows by one ball width each time the level drops.
                Node.SourceRect = new Rectangle(0, 0, gridTexture.Width, gameState.BallWidth * gameState.OffSetLevelY / gameState.BallWidth - 1);
            }

            #endregion GridImage

            #region Background Color Change

            // Each channel steps by one toward the target per frame, so a gap of 200 on a channel
            // takes 200 frames. Once all three channels match, along with the opaque alpha both
            // colours share, a new random target is picked.
            if (Node.ObjectType == (int)SpriteType.BACKGROUND)
            {
                if (Node.Color.R > gameState.BackGroundColorChange.R)
                {
                    Node.Color = new Color(Node.Color.R - 1, Node.Color.G, Node.Color.B);
                }

                if (Node.Color.R < gameState.BackGroundColorChange.R)
                {
                    Node.Color = new Color(Node.Color.R + 1, Node.Color.G, Node.Color.B);
                }

                if (Node.Color.G > gameState.BackGroundColorChange.G)
                {
                    Node.Color = new Color(Node.Color.R, Node.Color.G - 1, Node.Color.B);
                }

                if (Node.Color.G < gameState.BackGroundColorChange.G)
                {
                    Node.Color = new Color(Node.Color.R, Node.Color.G + 1, Node.Color.B);
                }

                if (Node.Color.B > gameState.BackGroundColorChange.B)
                {
                    Node.Color = new Color(Node.Color.R, Node.Color.G, Node.Color.B - 1);
                }

                if (Node.Color.B < gameState.BackGroundColorChange.B)
                {
                    Node.Color = new Color(Node.Color.R, Node.Color.G, Node.Color.B + 1);
                }

                if (Node.Color == gameState.BackGroundColorChange)
                {
                    gameState.BackGroundColorChange = new Color(randNums.Next(0, 256), randNums.Next(0, 256), randNums.Next(0, 256));
                }
            }
            #endregion

            #region Ball Explosion Movement

            // Frames advance every AnimationSpeed ms. The column counter runs up to Animation.X -
            // 1 and then wraps to the next row, and once the row passes Animation.Y - 1 the node
            // is deactivated. Each frame is cut as a 64x64 rectangle at column times width/X and
            // row times height/Y.
            if (Node.ObjectType == (int)SpriteType.EXPLOSION)
            {
                // The first update only stamps the start time, so the first frame change comes
                // AnimationSpeed ms later.
                if (Node.StartTimer == false)
                {
                    Node.timeStart = gameTime.TotalGameTime.TotalMilliseconds;
                    Node.StartTimer = true;
                }
                if (gameTime.TotalGameTime.TotalMilliseconds - Node.timeStart > Node.AnimationSpeed && Node.StartTimer == true)
                {
                    Node.timeStart = gameTime.TotalGameTime.TotalMilliseconds;
                    if (Node.AnimationOffsetX > Node.Animation.X - 2)
                    {
                        Node.AnimationOffsetX = -1;
                        Node.AnimationOffsetY++;
                    }

                    if (Node.AnimationOffsetY > Node.Animation.Y - 1)
                    {
                        Node.Active = false;
                    }
                    Node.AnimationOffsetX++;

                    if (Node.Active == true)
                    {
                        Node.SourceRect = new Rectangle((int)(Node.AnimationOffsetX * (Node.texture.Width / Node.Animation.X)), (int)(Node.AnimationOffsetY * (Node.texture.Height / Node.Animation.Y)), 64, 64);
                        Node.Origin = new Vector2(Node.SourceRect.Width / 2, Node.SourceRect.Height / 2);
                    }
                }
            }

            #endregion Explosion Animation

            #region Ball Movement

            if (Node.ObjectType == (int)SpriteType.BALL)
            {
                // Only one ball moves to the launcher at a time: the next ball stays in
                // WAITPREPARE while IsLauncherLoaded is true, which lasts from the moment a ball
                // reaches the launcher until it is fired.
                if (Node.Ball.State == (int)BallStateList.WAITPREPARE && !gameState.Launcher.IsLauncherLoaded)
                {
                    Node.Ball.State = (int)BallStateList.PREPARE;
                }

                if (Node.Ball.State == (int)BallStateList.PREPARE && !gameState.Launcher.IsLauncherLoaded)
                {
                    // Rolls right at 0.2 pixels per millisecond while spinning; from x 512 to 640
                    // at 1280 wide, that takes 640 ms.
                    Node.Position += new Vector2(0.2f * deltaTime, 0);
                    Node.Rotation += 0.01f * deltaTime;

                    if (Node.Position.X >= worldWidth / 2)
                    {
                        // The ball is clamped to the exact centre because the shot starts from
                        // here. The next ball is queued only now, so it appears just as this one
                        // arrives.
                        Node.Position = new Vector2(worldWidth / 2, Node.Position.Y);
                        Node.Ball.State = (int)BallStateList.READYLAUNCH;

                        gameState.Launcher.StartTimerTime = gameTime.TotalGameTime.TotalSeconds;
                        gameState.Launcher.IsLauncherLoaded = true;

                        PrepareBall();
                    }
                }

                if (Node.Ball.State == (int)BallStateList.READYLAUNCH)
                {
                    // SecondsRemaining is set here to the whole seconds elapsed since the ball was
                    // loaded; both times are truncated separately, so the first step can come
                    // after less than a full second.
                    gameState.Launcher.SecondsRemaining = (int)gameTime.TotalGameTime.TotalSeconds - (int)gameState.Launcher.StartTimerTime;

                    if (gameState.Launcher.SecondsRemaining >= 4)
                    {
                   
                        // TextSecondsMemory limits the countdown popup to one per whole second
                        // rather than one per frame.
                        if (gameState.Launcher.TextSecondsMemory != gameState.Launcher.SecondsRemaining)
                        {
                            gameState.Launcher.TextSecondsMemory = gameState.Launcher.SecondsRemaining;

                            // For a LauncherTimeLapse of 7, seconds 4, 5 and 6 show "3", "2!" and
                            // "1!!", and at 7 the ball fires on its own.
                            int nb_exclamations = 3-(int)(gameState.LauncherTimeLapse-gameState.Launcher.SecondsRemaining);

                            textNodeList.Add(new TextNode((gameState.LauncherTimeLapse - gameState.Launcher.SecondsRemaining).ToString()+new string('!',nb_exclamations), Content.Load<SpriteFont>("bonuspoints"), new Vector2(node2DList.Single(l => l.ObjectType == (int)SpriteType.LAUNCHER).Position.X - 25, node2DList.Single(l => l.ObjectType == (int)SpriteType.LAUNCHER).Position.Y - 100),new Color(255,255,255,255),(int)TextType.POINTS));
                        }
                    }

                    KeyboardState newState = Keyboard.GetState();

                    // Up fires at once; otherwise the ball fires itself when the elapsed seconds
                    // reach LauncherTimeLapse.
                    if (newState.IsKeyDown(Keys.Up) || gameState.Launcher.SecondsRemaining >= gameState.LauncherTimeLapse)
                    {
                        gameState.Launcher.IsLauncherLoaded = false;

                        Node.Ball.State = (int)BallStateList.BULLET;
                        // Speed is the negated unit direction, and BULLET adds -Speed times
                        // deltaTime, so the ball travels 1 pixel per millisecond along the
                        // launcher angle; at 270 degrees Speed is (0, 1) and the ball moves up.
                        Node.Ball.Speed = new Vector2((float)-Math.Cos(gameState.Launcher.Angle), (float)-Math.Sin(gameState.Launcher.Angle));

                        gameState.NumberOfLaunch++;
                        SoundShooting.Play();

                        // Every eighth launch moves all FIXED balls and the grid offset down one
                        // ball width, and a ball reaching y 600 ends the game. Draw shakes the
                        // board while NumberOfLaunch is above 6.
                        if (gameState.NumberOfLaunch >= 8)
                        {
                            gameState.OffSetLevelY += gameState.BallWidth;

                            for (int i = 0; i <= ball2DList.Count - 1; i++)
                            {
                                if (ball2DList[i].ObjectType == (int)SpriteType.BALL && ball2DList[i].Ball.State == (int)BallStateList.FIXED)
                                {
                                    ball2DList[i].Position += new Vector2(0, gameState.BallWidth);

                                    if (ball2DList[i].Position.Y >= 600)
                                    {
                                        gameState.State = (int)StateList.GAMEOVER;
                                    }
                                }
                            }

                            gameState.NumberOfLaunch = 0;
                        }
                    }
                }

                if (Node.Ball.State == (int)BallStateList.BULLET)
                {
                    Node.Position += (-Node.Ball.Speed * (float)deltaTime);

                    // The side walls sit at x 440 and 840 with the texture width used as the
                    // diameter; flipping Speed.X bounces the ball back.
                    if (Node.Position.X <= 440 + Node.texture.Width / 2)
                    {
                        Node.Ball.Speed = new Vector2(Node.Ball.Speed.X * -1, Node.Ball.Speed.Y);
                    }

                    if (Node.Position.X >= 840 - Node.texture.Width / 2)
                    {
                        Node.Ball.Speed = new Vector2(Node.Ball.Speed.X * -1, Node.Ball.Speed.Y);
                    }

                    // The grid's top edge moves down with OffSetLevelY; reaching it sticks the
                    // ball just as a hit on another ball does, and the snap then picks the nearest
                    // free slot.
                    if (Node.Position.Y <= 60 + Node.texture.Width / 2 + gameState.OffSetLevelY)
                    {
                        Node.Ball.State = (int)BallStateList.FIXED;
                        Node.Position = GetClosestGridPosition(Node.Position);

                        if (Node.Position.Y >= 600)
                        {
                            gameState.State = (int)StateList.GAMEOVER;
                        }

                        // The UID lists are filled in this order: AnalyzeGrid finds the
                        // same-colour cluster, GetNeighbours needs that cluster,
                        // DetectFallingBalls needs both, and DeleteBalls then bursts the cluster.
                        gameState.SameColorList.Clear();

                        AnalyzeGrid(Node);
                        if (gameState.SameColorList.Count >= 3)
                        {
                            gameState.NeighbourList.Clear();
                            GetNeighbours();

                            gameState.NeedFallList.Clear();
                            DetectFallingBalls();

                            DeleteBalls();
                            gameState.NeedToManage = true;
                        }
                    }

                    // Comparing GetHashCode skips the moving ball itself; other BALL nodes count
                    // only when FIXED.
                    for (int i = 0; i <= ball2DList.Count - 1 && Node.Ball.State == (int)BallStateList.BULLET; i++)
                    {
                        if (ball2DList[i].GetHashCode() != Node.GetHashCode())
                        {
                            if (ball2DList[i].ObjectType == (int)SpriteType.BALL && ball2DList[i].Ball.State == (int)BallStateList.FIXED)
                            {

                                float distance = Vector2.Distance(ball2DList[i].Position, Node.Position);
                                // A hit is a centre distance within one ball width. Sticking
                                // makes the ball FIXED, which ends the loop, so a shot that lands
                                // beside another ball is not scored twice.
                                if (distance <= Node.texture.Width)
                                {
                                    // A hit snaps and scores the same way as reaching the top, and
                                    // it also plays the explosion sound when a cluster bursts.
                                    Node.Ball.State = (int)BallStateList.FIXED;
                                    Node.Position = GetClosestGridPosition(Node.Position);

                                    if (Node.Position.Y >= 600)
                                    {
                                        gameState.State = (int)StateList.GAMEOVER;
                                    }

                                    gameState.SameColorList.Clear();

                                    AnalyzeGrid(Node);

                                    if (gameState.SameColorList.Count >= 3)
                                    {
                                        gameState.NeighbourList.Clear();
                                        GetNeighbours();

                                        gameState.NeedFallList.Clear();
                                        DetectFallingBalls();

                                        DeleteBalls();
                                        gameState.NeedToManage = true;

                                        SoundExplosion.Play();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            #endregion Ball Movement

            // This check sits outside the BALL block, so any node whose ball state is FALLING
            // falls. Speed grows by FallingAcceleration each millisecond, alpha drops 5 per frame
            // from an opaque start to clear after 51 frames, and at y 660 the node is deactivated
            // for removal.
            if (Node.Ball.State == (int)BallStateList.FALLING)
            {
                Node.Ball.FallingSpeed += Node.Ball.FallingAcceleration * deltaTime;
                Node.Position += Node.Ball.FallingSpeed * deltaTime;

                if (Node.Color.A > 0)
                {
                    Node.Color = new Color(Node.Color.R, Node.Color.G, Node.Color.B, Node.Color.A - 5);
                }

                if (Node.Position.Y >= 660)
                {
                    Node.Active = false;
                }
            }

            #region Launcher

            if (Node.ObjectType == (int)SpriteType.LAUNCHER)
            {
                KeyboardState newState = Keyboard.GetState();

                // Rotation moves 0.0025 rad per ms, about 143 degrees a second, within 190 to 350
                // degrees; the bound is checked before the step, so the angle can pass it by one
                // frame's step.
                if (newState.IsKeyDown(Keys.Right) && MathHelper.ToDegrees(Node.Rotation) <= 350)
                {
                    Node.Rotation += 0.0025f * deltaTime;
                    // Angle is copied from the sprite so the next shot follows the drawn barrel.
                    gameState.Launcher.Angle = Node.Rotation;
                }

                if (Keyboard.GetState().IsKeyDown(Keys.Left) && MathHelper.ToDegrees(Node.Rotation) >= 190)
                {
                    Node.Rotation -= 0.0025f * deltaTime;
                    gameState.Launcher.Angle = Node.Rotation;
                }
            }

            #endregion Laucher Movement
        }

        /// <summary>
        /// On the first call, or after Draw clears the list on Enter, builds 100 balls of random
        /// colour at the screen centre with angles spread 3.6 degrees apart. Each frame the angles
        /// advance 0.0005 rad per ms and the radii grow 0.5 pixels per ms, so the balls spread out
        /// from the centre along a looping path.
        /// </summary>
        private void UpdateBallAnimation(GameTime gameTime)
        {
            if (animationBallList.Count == 0)
            {
                for (int i = 0; i < 100; i++)
                {
                    int ballcolor = 0;
                    ballcolor = randNums.Next(0, 5);

                    Texture2D textureRep = null;

                    switch (ballcolor)
                    {
                        case 0:
                            textureRep = redBallTexture;
                            break;
                        case 1:
                            textureRep = greenBallTexture;
                            break;
                        case 2:
                            textureRep = blueBallTexture;
                            break;
                        case 3:
                            textureRep = purpleBallTexture;
                            break;
                        case 4:
                            textureRep = yellowBallTexture;
                            break;
                        default:
                            break;
                    }

                    Scene2DNode ball = new Scene2DNode(textureRep, new Vector2((worldWidth / 2), (worldHeight / 2)), (int)SpriteType.BALL, Color.White, 0, new Vector2(1, 1));
                    ball.Angle = new Vector2(2 * MathHelper.Pi / 100 * i, 2 * MathHelper.Pi / 100 * i);
                    ball.Radius = new Vector2(0, 0);

                    animationBallList.Add(ball);
                }
            }


            foreach (Scene2DNode node in animationBallList)
            {
                node.Angle += new Vector2(0.0005f * gameTime.ElapsedGameTime.Milliseconds, 0.0005f * gameTime.ElapsedGameTime.Milliseconds);

                // The X radius grows until worldWidth/1.8, about 711 at 1280 wide. The Y radius
                // grows only while the X radius is below worldHeight/3, 240 at 720 high, so both
                // grow together for about 480 ms and Y then stops near 240.
                if (node.Radius.X < worldWidth/1.8)
                {
                    node.Radius += new Vector2(0.5f * gameTime.ElapsedGameTime.Milliseconds, 0);
                }

                if (node.Radius.X < worldHeight/3)
                {
                    node.Radius += new Vector2(0, 0.5f * gameTime.ElapsedGameTime.Milliseconds);
                }

                // sin(cos(angle)) stays within about plus or minus 0.84, so at full radius the
                // balls swing about 600 pixels either side of the centre; the y term,
                // cos(sin(angle)) times sin(angle), keeps each ball within its Y radius.
                node.Position = new Vector2((float)(node.Radius.X * Math.Sin(Math.Cos(node.Angle.X)) + worldWidth / 2), (float)(node.Radius.Y * Math.Cos(Math.Sin(node.Angle.Y)) * Math.Sin(node.Angle.Y) + worldHeight / 2));
            }
        }

        /// <summary>
        /// Because worldWidth and worldHeight equal the viewport size, both upper limits are 0, and
        /// the camera is held at the origin, which cancels any WASD movement from MoveCamera.
        /// </summary>
        private void CapCameraPosition()
        {
            //Limits the camera's movement to the world's height
            Vector2 tempCameraPosition = camera2d.Position;
            if (tempCameraPosition.X > worldWidth - graphics.GraphicsDevice.Viewport.Width)
            {
                tempCameraPosition.X = worldWidth - graphics.GraphicsDevice.Viewport.Width;
            }
            if (tempCameraPosition.X < 0)
            {
                tempCameraPosition.X = 0;
            }
            if (tempCameraPosition.Y > worldHeight - graphics.GraphicsDevice.Viewport.Height)
            {
                tempCameraPosition.Y = worldHeight - graphics.GraphicsDevice.Viewport.Height;
            }
            if (tempCameraPosition.Y < 0)
            {
                tempCameraPosition.Y = 0;
            }
            camera2d.Position = tempCameraPosition;
        }

        /// <summary>
        /// Pans the 2D camera 5 pixels per frame for each held W, A, S or D key, and several keys
        /// combine; CapCameraPosition runs right after this in Update.
        /// </summary>
        private void MoveCamera()
        {
            KeyboardState keyboardState = Keyboard.GetState();
            Keys[] pressedKeys = keyboardState.GetPressedKeys();
            float cameraMovementSpeed = 5;

            foreach (Keys key in pressedKeys)
            {
                switch (key)
                {
                    case Keys.W:
                        camera2d.Translate(new Vector2(0, -cameraMovementSpeed));
                        break;

                    case Keys.D:
                        camera2d.Translate(new Vector2(cameraMovementSpeed, 0));
                        break;

                    case Keys.S:
                        camera2d.Translate(new Vector2(0, cameraMovementSpeed));
                        break;

                    case Keys.A:
                        camera2d.Translate(new Vector2(-cameraMovementSpeed, 0));
                        break;
                }
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Draw also carries the game loop: each node is updated and drawn in the same pass, so
            // the logic runs once per drawn frame.
            GraphicsDevice.Clear(Color.Black);
            KeyboardState newState = Keyboard.GetState();

            if (newState.IsKeyDown(Keys.Escape))
            {
                Exit();
            }
            foreach (Scene3DNode node in node3DList)
            {
                camera3d.DrawNode(node);
                Update3DNode(node, gameTime);
            }

            // Immediate mode draws sprites in call order, so list order decides layering;
            // NonPremultiplied blending treats each Color's alpha as straight alpha, which the
            // fades rely on.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);

            if (gameState.State == (int)StateList.INTROSCREEN)
            {
                camera2d.DrawNode(IntroScreen);

                UpdateBallAnimation(gameTime);

                if (Keyboard.GetState().IsKeyDown(Keys.Enter))
                { 
                    gameState.State =(int)StateList.PLAY;
                    // Clearing the animation balls on leaving the intro means a later visit
                    // rebuilds them.
                    animationBallList.Clear();
                }

                for (int i = animationBallList.Count - 1; i >= 0; i--)

                {
                    camera2d.DrawNode(animationBallList[i]);
                }
            }

            if (gameState.State != (int)StateList.INTROSCREEN)
            {

                #region 2DNodes

                // Walking backwards lets RemoveAt drop the current node without skipping the next
                // one, and draws later list entries first.
                for (int i = node2DList.Count - 1; i >= 0; i--)
                {

                    // Each level hides the other level's title and tile sprites, which skip both
                    // update and draw.
                    if (gameState.Level == (int)LevelList.LEVEL1 && node2DList[i].ObjectType != (int)SpriteType.LEVEL2TEXT && node2DList[i].ObjectType != (int)SpriteType.LEVEL2TILE)
                    {
                        Update2DNode(node2DList[i], gameTime);
                        camera2d.DrawNode(node2DList[i]);

                    }

                    if (gameState.Level == (int)LevelList.LEVEL2 && node2DList[i].ObjectType != (int)SpriteType.LEVEL1TEXT && node2DList[i].ObjectType != (int)SpriteType.LEVEL1TILE)
                    {
                        Update2DNode(node2DList[i], gameTime);
                        camera2d.DrawNode(node2DList[i]);
                    }

                    if(node2DList[i].Active==false)
                    {
                        node2DList.RemoveAt(i);
                        ManageGameState();
                    }
                }

                // Reset to 0 every frame and set to plus or minus 5 only on the frame the 100 ms
                // shake timer fires. It then applies to every ball drawn later in the same loop,
                // so the board jolts sideways in alternate directions about ten times a second.
                int YoscillatorDimension = 0;
                // During WIN and GAMEOVER balls are neither updated nor drawn, which freezes and
                // hides the board.
                if (gameState.State != (int)StateList.WIN && gameState.State != (int)StateList.GAMEOVER)
                {
                    // Update2DNode may append balls, such as the next launcher ball or explosions,
                    // at the end, which leaves index i valid; those new entries are first updated
                    // on the next frame.
                    for (int i = ball2DList.Count - 1; i >= 0; i--)
                    {
                        Update2DNode(ball2DList[i], gameTime);

                        #region Draw Limit
                        if (ball2DList[i].Ball.State == (int)BallStateList.FIXED&&gameState.NumberOfLaunch>6)
                        {
                    
                            if (gameTime.TotalGameTime.TotalMilliseconds - TimerOffsetSwitch > 100)
                            {
                                TimerOffsetSwitch = gameTime.TotalGameTime.TotalMilliseconds;

                                if (OffsetSwitchValue)
                                {
                                    OffsetSwitchValue = !OffsetSwitchValue;

                                    YoscillatorDimension = -5;
                                }
                                else
                                {
                                    OffsetSwitchValue = !OffsetSwitchValue;

                                    YoscillatorDimension = 5;
                                }
                            }
                        }
                        #endregion Draw Limit

                        // Drawn through spriteBatch directly rather than through camera2d so the
                        // shake offset can be added to X.
                        spriteBatch.Draw(ball2DList[i].texture, new Vector2(ball2DList[i].Position.X+YoscillatorDimension, ball2DList[i].Position.Y), ball2DList[i].SourceRect, ball2DList[i].Color, ball2DList[i].Rotation, ball2DList[i].Origin, ball2DList[i].Scale, SpriteEffects.None, 0);

                        if (ball2DList[i].Active == false)
                        {
                            ball2DList.RemoveAt(i);

                            ManageGameState();
                        }
                    }
                }

                // Text nodes are drawn before they update, so each frame shows the alpha and
                // position from the previous update.
                for (int i = textNodeList.Count - 1; i >= 0; i--)
                {
                    textNodeList[i].Draw(spriteBatch);
                    UpdateTextNode(textNodeList[i], gameTime);

                    if (textNodeList[i].Active == false)
                    {
                    textNodeList.RemoveAt(i);
                    }
                }

                // End screens fade in by 5 alpha per frame from 0, reach full opacity after 51
                // frames, and the final score is drawn over them.
                if (gameState.State == (int)StateList.WIN)
                {
                    if (YouWinNode.Color.A < 255)
                    {
                        YouWinNode.Color = new Color(255, 255, 255, YouWinNode.Color.A + 5);
                    }
                    camera2d.DrawNode(YouWinNode);
                    FinalScore.Text = "Final Score:" + gameState.Score.ToString();
                    FinalScore.Draw(spriteBatch);
                }

                if (gameState.State == (int)StateList.GAMEOVER)
                {
                    if (GameOverNode.Color.A < 255)
                    {
                        GameOverNode.Color = new Color(255, 255, 255, GameOverNode.Color.A + 5);
                    }
                    camera2d.DrawNode(GameOverNode);
                    FinalScore.Text = "Final Score:" + gameState.Score.ToString();
                    FinalScore.Draw(spriteBatch);
                }
            }
            #endregion 2DNodes

            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
