/*
 * Holds a queued play-card action together with a stats backup and the next card type.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace Derelicts
{
    public class QueuedCard
    {
        public PlayCardAction action;
        public Stats statsBackup;
        public CardType nextCardType;

        public QueuedCard()
        {
        }
    }
}
