/*
 * Defines five ball colors; their underlying values run 0 to 4 in declaration order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxviRix
{
	public enum BallColor { RED, GREEN, BLUE, PURPLE, YELLOW };
}
