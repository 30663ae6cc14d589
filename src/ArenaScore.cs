/*
 * The result of an arena run, kept in the GameState: the name of whoever defeated the crew, which
 * the game over panel shows.
 */
namespace Derelicts
{
    public class ArenaScore
    {
        public string KilledBy { get; set; }

        public ArenaScore()
        {
            KilledBy = string.Empty;
        }
    }
}
