// Part of the Dialogue System stand-in: plays one conversation of the dialogue database for the
// DialogueSystemController. A conversation record (its ID is the entries' conversationID) holds its
// dialogue entries in "Entries", each a table { ID, Actor, Dialogue_Text, Menu_Text, Conditions, Script,
// Links = { entry IDs } }; an entry's speaker is its Actor's record (IsPlayer: a player entry). Play follows
// the links from the first entry (or a given one): an entry is taken only when its Conditions (Lua) are
// true; when it is reached its Script (Lua) runs, then its links' Conditions are checked and its text, if
// any, is spoken as a subtitle for the time the subtitle settings give, or until cancelled. Links to NPC
// entries go on to the first of them; links to player entries open the response menu (one player entry
// without menu text is spoken without it). The conversation ends where an entry links nowhere.
using System.Collections;
using System.Collections.Generic;
using Language.Lua;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    internal sealed class ConversationController
    {
        private readonly DialogueSystemController _manager;
        private readonly LuaTable _record;
        private readonly int _conversationId;
        private readonly Dictionary<int, LuaTable> _entries = new Dictionary<int, LuaTable>();
        private readonly LuaTable _firstEntry;
        private Subtitle _subtitle;
        private bool _subtitleCancelled;
        private Response _chosen;

        public ConversationController(DialogueSystemController manager, LuaTable record)
        {
            _manager = manager;
            _record = record;
            LuaNumber id = record != null ? record.GetValue("ID") as LuaNumber : null;
            _conversationId = id != null ? (int)id.Number : 0;
            LuaTable entries = record != null ? record.GetValue("Entries") as LuaTable : null;
            if (entries != null && entries.ListValues != null)
            {
                foreach (LuaValue value in entries.ListValues)
                {
                    LuaTable entry = value as LuaTable;
                    if (entry != null)
                    {
                        _entries[EntryId(entry)] = entry;
                        _firstEntry = _firstEntry ?? entry;
                    }
                }
            }
        }

        /// <summary>Plays from the entry of that id, or from the first entry; stops as soon as the manager's
        /// conversation is no longer this one.</summary>
        public IEnumerator Play(int initialEntryId)
        {
            LuaTable entry;
            if (initialEntryId < 0 || !_entries.TryGetValue(initialEntryId, out entry))
            {
                entry = _firstEntry;
            }
            while (entry != null && IsCurrent)
            {
                Lua.Run(Field(entry, "Script"));
                List<LuaTable> links = TakenLinks(entry);
                if (!IsCurrent)
                {
                    yield break;
                }
                string text = Field(entry, "Dialogue_Text");
                if (!string.IsNullOrEmpty(text))
                {
                    yield return Speak(entry, text);
                    if (!IsCurrent)
                    {
                        yield break;
                    }
                }

                List<LuaTable> npcLinks = links.FindAll(e => Speaker(e).characterType == CharacterType.NPC);
                if (npcLinks.Count > 0 || links.Count == 0)
                {
                    entry = npcLinks.Count > 0 ? npcLinks[0] : null;
                }
                else if (links.Count == 1 && string.IsNullOrEmpty(Field(links[0], "Menu_Text")))
                {
                    entry = links[0];
                }
                else
                {
                    yield return ResponseMenu(links);
                    if (!IsCurrent)
                    {
                        yield break;
                    }
                    entry = _entries[_chosen.destinationEntry.id];
                }
            }
            if (IsCurrent)
            {
                // A conversation with no lines still ends on a later frame, as one with lines does.
                yield return null;
                if (IsCurrent)
                {
                    _manager.StopConversation();
                }
            }
        }

        /// <summary>OnCancelSubtitle: the subtitle being shown ends now.</summary>
        public void CancelSubtitle()
        {
            if (_subtitle != null)
            {
                _subtitleCancelled = true;
            }
        }

        private bool IsCurrent
        {
            get { return _manager != null && _manager.IsConversationActive && _manager.CurrentConversation == this; }
        }

        private IEnumerator Speak(LuaTable entry, string text)
        {
            Subtitle subtitle = new Subtitle
            {
                speakerInfo = Speaker(entry),
                formattedText = new FormattedText(text),
                dialogueEntry = new DialogueEntry { id = EntryId(entry), conversationID = _conversationId }
            };
            _subtitle = subtitle;
            _subtitleCancelled = false;
            if (_manager.DialogueUI != null)
            {
                _manager.DialogueUI.ShowSubtitle(subtitle);
            }
            _manager.Send("OnConversationLine", subtitle);

            SubtitleSettings settings = _manager.displaySettings.subtitleSettings;
            float duration = Mathf.Max(settings.minSubtitleSeconds, text.Length / Mathf.Max(1f, settings.subtitleCharsPerSecond));
            for (float shown = 0f; shown < duration && !_subtitleCancelled && IsCurrent; shown += Time.deltaTime)
            {
                yield return null;
            }
            _subtitle = null;
            if (_subtitleCancelled && IsCurrent)
            {
                _manager.Send("OnConversationLineCancelled", subtitle);
            }
        }

        private IEnumerator ResponseMenu(List<LuaTable> links)
        {
            Response[] responses = new Response[links.Count];
            for (int i = 0; i < links.Count; i++)
            {
                string menuText = Field(links[i], "Menu_Text");
                responses[i] = new Response
                {
                    formattedText = new FormattedText(!string.IsNullOrEmpty(menuText) ? menuText : Field(links[i], "Dialogue_Text")),
                    destinationEntry = new DialogueEntry { id = EntryId(links[i]), conversationID = _conversationId }
                };
            }
            _chosen = null;
            _manager.Send("OnConversationResponseMenu", responses);
            if (_manager.DialogueUI != null)
            {
                _manager.DialogueUI.ShowResponses(responses, response => _chosen = response);
            }
            while (_chosen == null && IsCurrent)
            {
                yield return null;
            }
            if (_manager.DialogueUI != null)
            {
                _manager.DialogueUI.HideResponses();
            }
        }

        /// <summary>The linked entries whose Conditions are true, in link order.</summary>
        private List<LuaTable> TakenLinks(LuaTable entry)
        {
            List<LuaTable> taken = new List<LuaTable>();
            LuaTable links = entry.GetValue("Links") as LuaTable;
            if (links == null || links.ListValues == null)
            {
                return taken;
            }
            foreach (LuaValue link in links.ListValues)
            {
                LuaTable next;
                if (link is LuaNumber && _entries.TryGetValue((int)((LuaNumber)link).Number, out next))
                {
                    string conditions = Field(next, "Conditions");
                    if (string.IsNullOrEmpty(conditions) || Lua.Run("return " + conditions).AsBool)
                    {
                        taken.Add(next);
                    }
                }
            }
            return taken;
        }

        // The entry's speaker; the conversation's actor or conversant transform when the entry names the
        // record's actor or conversant, so that its OverrideActorName counts.
        private CharacterInfo Speaker(LuaTable entry)
        {
            string actor = Field(entry, "Actor");
            Transform transform = actor == Field(_record, "Actor") ? _manager.CurrentActor
                : actor == Field(_record, "Conversant") ? _manager.CurrentConversant : null;
            return DialogueSystemController.MakeCharacterInfo(entry, "Actor", transform, CharacterType.NPC);
        }

        private static int EntryId(LuaTable entry)
        {
            LuaNumber id = entry.GetValue("ID") as LuaNumber;
            return id != null ? (int)id.Number : 0;
        }

        private static string Field(LuaTable table, string name)
        {
            LuaString value = table != null ? table.GetValue(name) as LuaString : null;
            return value != null ? value.Text : null;
        }
    }
}
