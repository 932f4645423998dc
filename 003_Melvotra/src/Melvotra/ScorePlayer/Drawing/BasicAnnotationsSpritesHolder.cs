using System.Collections.Generic;
using UnityEngine;

namespace Melvotra.ScorePlayer.Drawing
{
    /// <summary>
    /// Gives the sprite of each basic annotation image id. No sticker artwork ships with the code,
    /// so every id gets a blank square sprite of the sticker size, made once and reused.
    /// </summary>
    public class BasicAnnotationsSpritesHolder : MonoBehaviour
    {
        /// <summary>
        /// Edge length in pixels; basic annotations are drawn at this size times the score scale.
        /// </summary>
        [SerializeField] private int _spriteSize = 64;

        private readonly Dictionary<int, Sprite> _sprites = new();

        public Sprite GetSpriteForAnnotation(int imageId)
        {
            if (!_sprites.TryGetValue(imageId, out Sprite sprite))
            {
                var texture = new Texture2D(_spriteSize, _spriteSize);
                sprite = Sprite.Create(texture, new Rect(0, 0, _spriteSize, _spriteSize), Vector2.one * 0.5f);
                _sprites[imageId] = sprite;
            }

            return sprite;
        }
    }
}
