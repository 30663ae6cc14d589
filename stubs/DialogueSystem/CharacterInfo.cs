// Stand-in for the Dialogue System's CharacterInfo: a conversation participant (actor record and portrait).
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class CharacterInfo
    {
        public int id;
        public string nameInDatabase;
        public CharacterType characterType;
        public Texture2D portrait;

        public string Name { get; set; }
    }
}
