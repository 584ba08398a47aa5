/*
 * Draws 2D scene nodes through one shared SpriteBatch, offsetting each node by the camera position
 * so that moving the camera scrolls everything drawn through it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Windows;

namespace IxviRix
{
    //Camera 2D
    public class Camera2D 
    {
        private SpriteBatch spriteRenderer;
        private Vector2 cameraPosition;

        public Vector2 Position
        {
            get {return cameraPosition;}
            set { cameraPosition = value; }
        }
        
        public Camera2D(SpriteBatch renderer)
    	{
            spriteRenderer = renderer;
            cameraPosition = new Vector2(0,0);
        }

        public void DrawNode(Scene2DNode node)
        {
            Vector2 transformedPosition = ApplyTransformations(node.Position);
            node.Draw (spriteRenderer, transformedPosition);
        }

        private Vector2 ApplyTransformations(Vector2 nodePosition)
        {
            // Subtracting the camera position gives screen space: a node at (300,200) with the
            // camera at (100,0) is drawn at (200,200).
            Vector2 transformedPosition = nodePosition - cameraPosition;

            return transformedPosition;
        }

        public void Translate(Vector2 moveVector)
        {
            cameraPosition = cameraPosition + moveVector;
        }
    }
}
