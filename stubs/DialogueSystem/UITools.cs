// Stand-in for the Dialogue System's UITools: a sprite for a portrait texture (art is never decoded here).
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class UITools
    {
        public static Sprite CreateSprite(Texture2D texture)
        {
            return texture != null ? new Sprite { name = texture.name } : null;
        }
    }
}
