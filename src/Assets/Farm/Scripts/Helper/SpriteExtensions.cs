using UnityEngine;

namespace Assets.Farm.Scripts.Helper
{
    public static class SpriteExtensions
    {
        /// <summary>
        /// The texture the sprite is drawn from.
        /// </summary>
        public static Texture2D SpriteToTexture(this Sprite sprite)
        {
            return sprite.texture;
        }
    }
}
