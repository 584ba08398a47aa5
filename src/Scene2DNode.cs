/*
 * Represents a drawable 2D sprite, optionally one frame of a sprite sheet, together with per-ball
 * movement data used by the game. The constructors fill in the source rectangle, origin, scale,
 * color and falling values. Draw passes these to SpriteBatch at whatever position the caller
 * supplies, which Camera2D computes as Position minus its own offset.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxviRix
{
    public class Scene2DNode
    {
        public Texture2D texture;
        private Vector2 worldPosition;
        private Rectangle sourcerect;
        
        
        
        private Vector2 scale;
        private Vector2 origin;
        private Vector2 animation;
        public double timeStart;
        public int AnimationSpeed, AnimationOffsetX, AnimationOffsetY;
        public bool StartTimer;
        private Color color;
        private float rotation;
        // Speed and acceleration balls.
        public struct Balls {
            /// <summary>
            /// Per-ball gameplay data; every constructor starts falling speed and falling
            /// acceleration at 0.001 on Y and 0 on X.
            /// </summary>
            public Int32 BallColor;
            public Vector2 Speed;
            public Vector2 FallingSpeed;
            public Int32 State;
            public Int32 UID;
            public Vector2 FallingAcceleration;
        }
        /// <summary>
        /// Ball is a struct field, so the constructors write its members in place on this node.
        /// </summary>
        public Balls Ball = new Balls();
        public Vector2 Angle = new Vector2(0, 0);
        public Vector2 Radius = new Vector2(0, 0);
        public bool Active;
        public int ObjectType;

        public Vector2 Position
        {
            get { return worldPosition; }
            set { worldPosition = value; }
        }

        public Vector2 Animation
        {
            get { return animation; }
            set { animation = value; }
        }

        public Rectangle SourceRect
        {
            get { return sourcerect; }
            set { sourcerect = value; }
        }

        public float Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        } 
        
        public Vector2 Scale
        {
            get { return scale; }
            set {scale = value; }
        } 
        
        public Vector2 Origin
        {
            get { return origin; }
            set {origin = value; }
        }

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

		//Constructor with Animation parameters
        public Scene2DNode(Texture2D texture, Vector2 position, int spritetype, Color color, float rotation, Vector2 scale, Vector2 Animation, int animationSpeed)
    	{
    	    this.texture = texture;
            AnimationOffsetX = 0;
            AnimationOffsetY = 0;
            animation = Animation;
            // With both offsets set to zero just above, the rectangle starts at (0,0) and covers
            // one frame: a 512x128 texture with Animation (4,1) gives a 128x128 rectangle.
            sourcerect = new Rectangle((int) (AnimationOffsetX*((float)this.texture.Width/animation.X-1)), (int)(AnimationOffsetY*((float)this.texture.Width/animation.Y-1)),(int)(this.texture.Width / Animation.X)*(AnimationOffsetX+1), (int)(this.texture.Height / Animation.Y)*(AnimationOffsetX+1));
            this.scale = scale;
            worldPosition = position;
            ObjectType = spritetype;
            Active =true;
            this.color = color;
            this.rotation = rotation;
            // The origin is taken from the frame, not the whole texture, so the sprite rotates and
            // scales about the frame's center, which is (64,64) in the example above.
            origin = new Vector2(sourcerect.Width / 2, sourcerect.Height / 2);
            Ball.FallingAcceleration.X = 0.0f;
            Ball.FallingAcceleration.Y = 0.001f;
            Ball.FallingSpeed.X = 0f;
            Ball.FallingSpeed.Y = 0.001f;
            AnimationSpeed = animationSpeed;
        }

		//Constructor
        public Scene2DNode(Texture2D texture, Vector2 position, int spritetype, Color color, float rotation, Vector2 scale)
        {
            this.texture = texture;
            // Without animation, the whole texture is the source rectangle.
            sourcerect = new Rectangle(0, 0, this.texture.Width, this.texture.Height);
            this.scale = scale;
            worldPosition = position;
            ObjectType = spritetype;
            Active = true;
            this.color = color;
            this.rotation = rotation;
            // With the origin at the texture center, Position marks the sprite's center, and
            // rotation and scale pivot around it; integer division drops half a pixel on odd
            // sizes.
            origin = new Vector2(texture.Width/2, texture.Height/2);
            Ball.FallingAcceleration.X = 0.0f;
            Ball.FallingAcceleration.Y = 0.001f;
            Ball.FallingSpeed.X = 0f;
            Ball.FallingSpeed.Y = 0.001f;
        }
	
		//Constructor
        public Scene2DNode(Texture2D texture, Vector2 position, int spritetype, Color color, Vector2 scale)
        {
            // Rotation is not set in this overload, so it stays at the float default of zero.
            this.texture = texture;
            sourcerect = new Rectangle(0, 0, this.texture.Width, this.texture.Height);
            this.scale = scale;
            worldPosition = position;
            ObjectType = spritetype;
            Active = true;
            this.color = color;
            origin = new Vector2(texture.Width / 2, texture.Height / 2);
            Ball.FallingAcceleration.X = 0.0f;
            Ball.FallingAcceleration.Y = 0.001f;
            Ball.FallingSpeed.X = 0f;
            Ball.FallingSpeed.Y = 0.001f;
        }
		
		//Constructor
        public Scene2DNode(Texture2D texture, Vector2 position, int spritetype)
        {
            this.texture = texture;
            sourcerect = new Rectangle(0, 0, this.texture.Width, this.texture.Height);
            // This overload draws at natural size and untinted: a scale of 1 and opaque white
            // leave the texture's pixels unchanged.
            scale = new Vector2(1f,1f);
            worldPosition = position;
            ObjectType = spritetype;
            Active = true;
            color = new Color(255, 255, 255, 255);

            origin = new Vector2(texture.Width / 2, texture.Height / 2);
            Ball.FallingAcceleration.X = 0.0f;
            Ball.FallingAcceleration.Y = 0.001f;
            Ball.FallingSpeed.X = 0f;
            Ball.FallingSpeed.Y = 0.001f;
        }
	
		//Drawing function
        public void Draw(SpriteBatch renderer, Vector2 drawPosition)
        {
           // The final 0 is the layer depth, and SpriteEffects.None means no flipping;
           // drawPosition replaces worldPosition, so the caller decides where on screen the sprite
           // lands.
           renderer.Draw(texture, drawPosition, sourcerect, color, rotation, origin, scale, SpriteEffects.None, 0f);
        }
    }
}
