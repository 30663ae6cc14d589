/*
 * Contract for whatever drives a CombatUnit in combat. Initialize hands it the unit plus the
 * action and end-turn callbacks, the view and hand panel are set separately, and card progress is
 * reported back through CardQueued, CardFinished and CardAnimationFinished.
 */
using System.Collections.Generic;

namespace Derelicts
{
    public interface IUnitController
    {
        void Initialize(CombatUnit unit, UnitActionDelegate actionHandler, EndUnitTurnDelegate endTurnHandler);
        void SetUnitView(UnitView unitView);
        void SetHandPanel(HandPanel handPanel);
        void StartTurn();
        void Activate();
        void Deactivate();
        List<CombatUnit> GetCardTargets();
        void CardQueued(PlayCardAction action, CardType nextCardType);
        void CardFinished(bool success, PlayCardAction action);
        void CardAnimationFinished(PlayCardAction action);
    }
}
