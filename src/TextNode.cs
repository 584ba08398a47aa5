/*
 * Holds a piece of text with its font, position, color and activity flags, and draws it through a
 * SpriteBatch supplied by the caller.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxviRix
{
    public class TextNode
    {
        private SpriteFont font;

        private Vector2 position;
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        private Vector2 speed;
        public Vector2 Speed
        {
            get { return speed;  }
            set { speed = value; }
        }

        private Color color;
        public Color ColorValue
        {
            get { return color; }
            set { color = value; }
        }

        private string text;

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public int ObjectType;
        public bool Active;

        /// <summary>
        /// Speed starts at zero and Active starts at true; the font is fixed at construction and
        /// has no setter.
        /// </summary>
        public TextNode(string text, SpriteFont font, Vector2 position, Color color, int objecttype)
        {
            this.text = text;
            this.font = font;
            this.position = position;
            speed = new Vector2(0,0);
            this.color = color;
            this.ObjectType = objecttype;
            Active = true;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Draws with Position as the top-left corner, with no rotation or scaling, using the
            // stored color.
            spriteBatch.DrawString(font, text, position, color);
        }
    }
}
