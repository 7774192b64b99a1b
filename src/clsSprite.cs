using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Tetris
{
    /// <summary>
    /// Holds one drawable image. The board reuses a single instance of this and moves its position
    /// for every cell it draws.
    /// </summary>
    class clsSprite
    {
        //properites of the sprite stored in vars that are publicly available
        public Texture2D texture;
        /// <summary>
        /// Top-left corner in screen pixels.
        /// </summary>
        public Vector2 position;
        public Vector2 size;

        //when the object is created gather the required variables
        //texture: this is the image for the sprite
        //position: x,y location of the object
        //size: width and height of the object
        public clsSprite(Texture2D newTexture, Vector2 newPosition, Vector2 newSize)
        {
            //set vars
            texture = newTexture;
            position = newPosition;
            size = newSize;
        }
    }
}
