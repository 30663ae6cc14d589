//store all the savegame data here inside a class

using System.Collections.Generic;

namespace Derelicts {
	public class SaveContainerV1 {
		/// <summary>
		/// Map data keyed by string, each map kept as raw bytes.
		/// </summary>
		public Dictionary <string, byte[]> Maps { get; set; }
		
		//party members
		public List <SavedCharacter> Characters { get; set; }
		
		//save all the game state here
		public GameState State { get; set; }
		
		/// <summary>
		/// Dialogue System state held as a single string.
		/// </summary>
		public string DialogueSystem { get; set; }
	}

}
