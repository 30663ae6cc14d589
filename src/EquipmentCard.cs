/*
 * Serializable data records for item cards: EquipmentCard pairs a card id with how many copies to
 * create, and EquipmentReplaceCard pairs two card ids, empty by default.
 */
namespace Derelicts
{
	[System.Serializable]
	public struct EquipmentCard
	{
		public int amount { get; set; }		
		public string cardId { get; set; }
	}
	
	[System.Serializable]
	public class EquipmentReplaceCard
	{
        public EquipmentReplaceCard()
        {
            cardId1 = string.Empty;
            cardId2 = string.Empty;
        }

		public EquipmentReplaceCard(string id1, string id2)
		{
			cardId1 = id1;
			cardId2 = id2;
		}

        public string cardId1 { get; set; }

        public string cardId2 { get; set; }
    }

}
