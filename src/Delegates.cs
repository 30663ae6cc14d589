/*
 * Declares callback signatures: a factory that builds a DatabaseEntry from an XmlReader, and
 * handlers for unit turns, unit actions, setting changes and target selection.
 */
using System.Xml;

namespace Derelicts
{
    public delegate DatabaseEntry DatabaseEntryFactoryDelegate(XmlReader reader);

    public delegate void EndUnitTurnDelegate(CombatUnit unit);

    public delegate void GameSettingChangedHandler(object value);

    public delegate void TargetSelectorDelegate(TargetSelectorResult result);

    public delegate void UnitActionDelegate(CombatUnit unit, UnitAction action);
}
