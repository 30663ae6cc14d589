/*
 * Plays the comic scene of one attack. A melee attack gets a single panel that holds the attacker
 * and its targets; any other attack gets an attacker panel sliding in from the attacker's side,
 * then a defender panel from the other side. Each panel is set up with its units, labels and
 * effects, slid in, and held until its camera move and result popups are over; then both panels
 * are hidden and onComplete runs. The combat flow waits on that callback (CombatManager finishes
 * the card from it), and the scene is also registered as a running animation of the caller's
 * animation block. Scenes requested while one is playing are queued. A director without panels
 * shows nothing and completes on the next frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Derelicts
{
    public class ComicSceneDirector : MonoBehaviour
    {
        /// <summary>
        /// An extra line of text shown over a unit's head in the panels, e.g. CRITICAL.
        /// </summary>
        public class ExtraPopupText
        {
            public CombatUnit unit;
            public string text;
            public Color color;
        }

        private class SceneRequest
        {
            public Attack attack;
            public AttackResult[] results;
            public Action onComplete;
        }

        public ComicPanel attackerPanel;
        public ComicPanel defenderPanel;
        /// <summary>
        /// World position where the first panel's units stand, far from the battlefield so only
        /// the panel cameras see them; each further panel stands panelSpacing to the right.
        /// </summary>
        public Vector3 sceneOrigin = new Vector3(0f, -100f, 0f);
        public float panelSpacing = 50f;
        /// <summary>
        /// World distance between the attacker and its targets in a melee panel.
        /// </summary>
        public float meleeDistance = 1.5f;
        /// <summary>
        /// Canvas distance between a panel and the screen edge it slides to.
        /// </summary>
        public float panelMargin = 40f;
        public float defenderPanelDelay = 0.35f;
        public float holdTime = 0.5f;
        /// <summary>
        /// Upper limit on waiting for a panel's slide, so a lost tween cannot stall the combat.
        /// </summary>
        public float maxSlideWait = 5f;

        private static ComicSceneDirector _instance;
        private ComicPanelEffectManager _effectManager;
        private List<ExtraPopupText> _extraPopups = new List<ExtraPopupText>();
        private Queue<SceneRequest> _queue = new Queue<SceneRequest>();
        private List<GameObject> _effects = new List<GameObject>();
        private List<ComicPanel> _usedPanels = new List<ComicPanel>();
        private bool _isPlaying;

        public static ComicSceneDirector Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<ComicSceneDirector>();
                    if (_instance == null)
                    {
                        _instance = new GameObject("ComicSceneDirector").AddComponent<ComicSceneDirector>();
                    }
                }
                return _instance;
            }
        }

        public ComicPanelEffectManager EffectManager
        {
            get
            {
                if (_effectManager == null)
                {
                    _effectManager = GetComponent<ComicPanelEffectManager>();
                }
                return _effectManager;
            }
        }

        public IEnumerable<ExtraPopupText> ExtraPopups
        {
            get { return _extraPopups; }
        }

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        public void ShowScene(Attack attack, AttackResult[] results, Action onComplete)
        {
            // Registered at once, so an animation block waiting on the caller's side also waits
            // for a queued scene.
            AnimationManager.Instance.AnimationStart(gameObject);
            _queue.Enqueue(new SceneRequest { attack = attack, results = results, onComplete = onComplete });
            if (!_isPlaying)
            {
                StartCoroutine(PlayScenes());
            }
        }

        private IEnumerator PlayScenes()
        {
            _isPlaying = true;
            while (_queue.Count > 0)
            {
                SceneRequest scene = _queue.Dequeue();
                yield return PlayScene(scene);
            }
            _isPlaying = false;
        }

        private IEnumerator PlayScene(SceneRequest scene)
        {
            List<ComicPanel> panels = new List<ComicPanel>();
            if (!SetupScene(scene, panels))
            {
                panels.Clear();
            }

            if (panels.Count == 0)
            {
                yield return null;
            }

            for (int i = 0; i < panels.Count; i++)
            {
                ComicPanel panel = panels[i];
                if (i > 0)
                {
                    yield return new WaitForSeconds(defenderPanelDelay);
                }

                if (!ShowPanel(panel, scene, i, panels.Count))
                {
                    break;
                }

                float waited = 0f;
                while (!panel.SlideComplete && waited < maxSlideWait)
                {
                    waited += Time.deltaTime;
                    yield return null;
                }
            }

            if (panels.Count > 0)
            {
                yield return new WaitForSeconds(GetHoldDuration(panels[panels.Count - 1], scene.results));
            }

            EndScene();

            if (scene.onComplete != null)
            {
                scene.onComplete();
            }
            AnimationManager.Instance.AnimationComplete(gameObject);
        }

        /// <summary>
        /// Sets up the panels of a scene; false when the setup failed, in which case the scene
        /// ends without panels so the combat goes on.
        /// </summary>
        private bool SetupScene(SceneRequest scene, List<ComicPanel> panels)
        {
            try
            {
                _extraPopups.Clear();
                _effects.Clear();
                _usedPanels.Clear();

                if (attackerPanel == null || defenderPanel == null || scene.attack == null || scene.results == null)
                {
                    return true;
                }

                Attack attack = scene.attack;
                Card card = attack.card;
                CombatUnit attacker = attack.attacker;

                List<CombatUnit> defenders = new List<CombatUnit>();
                for (int i = 0; i < scene.results.Length; i++)
                {
                    CombatUnit target = scene.results[i].target;
                    if (target == null && attack.targets != null && i < attack.targets.Count)
                    {
                        target = attack.targets[i].targetUnit;
                    }
                    defenders.Add(target);
                }
                if (defenders.Contains(null) || card == null)
                {
                    Debug.LogWarning("ComicSceneDirector: attack without card or target, scene skipped");
                    return true;
                }

                BuildExtraPopups(scene.results, defenders);

                if (attacker != null && card.IsMelee)
                {
                    // One panel with both sides: the attacker stands meleeDistance towards its own
                    // side of the defenders.
                    bool leftSide = attacker.Team == CombatTeam.Player;
                    attackerPanel.SetupPanel(attack, card, scene.results, leftSide);
                    _usedPanels.Add(attackerPanel);
                    attackerPanel.BasePosition = sceneOrigin + Vector3.right * (leftSide ? -meleeDistance : meleeDistance);
                    attackerPanel.SetAttackers(new[] { attacker });
                    attackerPanel.BasePosition = sceneOrigin;
                    attackerPanel.SetDefenders(defenders.ToArray());
                    attackerPanel.SetLabels(card.Name.ToUpper(), GetResultText(scene.results), !leftSide);
                    PlaceEffects(attackerPanel, GetEffectTags(card, attack, card.AttackerEffectTags), attack, scene.results);
                    PlaceEffects(attackerPanel, GetEffectTags(card, attack, card.DefenderEffectTags), attack, scene.results);
                    panels.Add(attackerPanel);
                    return true;
                }

                if (attacker != null)
                {
                    bool attackerLeft = attacker.Team == CombatTeam.Player;
                    attackerPanel.SetupPanel(attack, card, scene.results, attackerLeft);
                    _usedPanels.Add(attackerPanel);
                    attackerPanel.BasePosition = sceneOrigin;
                    attackerPanel.SetAttackers(new[] { attacker });
                    attackerPanel.SetLabels(card.Name.ToUpper(), null, !attackerLeft);
                    PlaceEffects(attackerPanel, GetEffectTags(card, attack, card.AttackerEffectTags), attack, scene.results);
                    panels.Add(attackerPanel);
                }

                bool defenderLeft = defenders[0].Team == CombatTeam.Player;
                defenderPanel.SetupPanel(attack, card, scene.results, defenderLeft);
                _usedPanels.Add(defenderPanel);
                defenderPanel.BasePosition = sceneOrigin + Vector3.right * panelSpacing;
                defenderPanel.SetDefenders(defenders.ToArray());
                defenderPanel.SetLabels(attacker == null ? card.Name.ToUpper() : null, GetResultText(scene.results), !defenderLeft);
                PlaceEffects(defenderPanel, GetEffectTags(card, attack, card.DefenderEffectTags), attack, scene.results);
                panels.Add(defenderPanel);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("ComicSceneDirector: scene setup failed: " + e);
                EndScene();
                return false;
            }
        }

        private bool ShowPanel(ComicPanel panel, SceneRequest scene, int index, int count)
        {
            try
            {
                RectTransform rt = (RectTransform)panel.transform;
                float screenWidth = CombatUIManager.Instance.referenceResolution.x;
                float width = rt.sizeDelta.x;

                // The first panel comes from the acting side; with two panels the second one
                // takes the other half of the screen.
                bool attackerLeft = scene.attack.attacker != null
                    ? scene.attack.attacker.Team == CombatTeam.Player
                    : scene.results[0].target != null && scene.results[0].target.Team != CombatTeam.Player;
                bool fromLeft = index == 0 ? attackerLeft : !attackerLeft;

                float x;
                if (count == 1)
                {
                    x = (screenWidth - width) / 2f;
                }
                else
                {
                    x = fromLeft ? panelMargin : screenWidth - width - panelMargin;
                }

                panel.ShowPanel(x, fromLeft);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("ComicSceneDirector: showing a panel failed: " + e);
                return false;
            }
        }

        /// <summary>
        /// A panel is held for its camera move or until its last result popup is placed,
        /// whichever is later, plus holdTime.
        /// </summary>
        private float GetHoldDuration(ComicPanel panel, AttackResult[] results)
        {
            int numShots = 0;
            if (results != null)
            {
                foreach (AttackResult result in results)
                {
                    if (result.shotResults != null && result.shotResults.Length > numShots)
                    {
                        numShots = result.shotResults.Length;
                    }
                }
            }

            float popups = panel.resultPopupStartDelay + numShots * panel.resultPopupInterval;
            return Mathf.Max(panel.animationDuration, popups) + holdTime;
        }

        private void EndScene()
        {
            foreach (ComicPanel panel in _usedPanels)
            {
                try
                {
                    panel.Hide();
                }
                catch (Exception e)
                {
                    Debug.LogError("ComicSceneDirector: hiding a panel failed: " + e);
                }
            }
            _usedPanels.Clear();

            foreach (GameObject effect in _effects)
            {
                if (effect != null)
                {
                    Destroy(effect);
                }
            }
            _effects.Clear();
            _extraPopups.Clear();
        }

        /// <summary>
        /// The effect tags of one side: the weapon's attacker tags (from the card's mod, else the
        /// attack's equipment) followed by the card's tags, unless the card lists "noequip".
        /// </summary>
        private List<string[]> GetEffectTags(Card card, Attack attack, string[] cardTags)
        {
            if (cardTags == null || cardTags.Length == 0)
            {
                return null;
            }

            List<string> tags = new List<string>();
            if (Array.IndexOf(cardTags, "noequip") == -1)
            {
                string[] equipmentTags = null;
                if (card.Mod != null)
                {
                    AttackerEffectTagsProperty property = card.Mod.GetProperty<AttackerEffectTagsProperty>();
                    if (property != null && property.AttackerEffectTags.Length > 0)
                    {
                        equipmentTags = property.AttackerEffectTags;
                    }
                }
                if (equipmentTags == null && attack.equipment != null)
                {
                    AttackerEffectTagsProperty property = attack.equipment.Mods[0].GetProperty<AttackerEffectTagsProperty>();
                    if (property != null)
                    {
                        equipmentTags = property.AttackerEffectTags;
                    }
                }
                if (equipmentTags != null)
                {
                    tags.AddRange(equipmentTags);
                }
            }
            foreach (string tag in cardTags)
            {
                if (tag != "noequip")
                {
                    tags.Add(tag);
                }
            }

            return new List<string[]> { tags.ToArray() };
        }

        private void PlaceEffects(ComicPanel panel, List<string[]> tags, Attack attack, AttackResult[] results)
        {
            if (tags == null || EffectManager == null)
            {
                return;
            }

            GameObject[] effects = EffectManager.GetEffects(tags, attack, results);
            if (effects == null)
            {
                return;
            }

            foreach (GameObject effect in effects)
            {
                IComicPanelEffect component = effect.GetComponent<IComicPanelEffect>();
                component.PlaceEffect(attack, panel);
                _effects.Add(effect);
            }
        }

        /// <summary>
        /// The panels show damage, misses and stuns themselves; these are the other results worth
        /// a line over the target's head.
        /// </summary>
        private void BuildExtraPopups(AttackResult[] results, List<CombatUnit> defenders)
        {
            for (int i = 0; i < results.Length; i++)
            {
                HashSet<StatType> triggered = new HashSet<StatType>();
                if (results[i].triggeredEffects != null)
                {
                    triggered.UnionWith(results[i].triggeredEffects);
                }
                if (results[i].shotResults != null)
                {
                    foreach (ShotResult shot in results[i].shotResults)
                    {
                        if (shot.hit == HitResult.Hit && shot.triggeredEffects != null)
                        {
                            triggered.UnionWith(shot.triggeredEffects);
                        }
                    }
                }

                if (triggered.Contains(StatType.InstantKillChance))
                {
                    AddExtraPopup(defenders[i], "LETHAL", Color.red);
                }
                if (triggered.Contains(StatType.CriticalChance))
                {
                    AddExtraPopup(defenders[i], "CRITICAL", new Color(0.8f, 0.25f, 0.8f));
                }
                if (triggered.Contains(StatType.PunctureChance))
                {
                    AddExtraPopup(defenders[i], "PUNCTURE", new Color(0.9f, 0.5f, 0.15f));
                }
                if (triggered.Contains(StatType.StaggerChance))
                {
                    AddExtraPopup(defenders[i], "STAGGER", Color.yellow);
                }
            }
        }

        private void AddExtraPopup(CombatUnit unit, string text, Color color)
        {
            _extraPopups.Add(new ExtraPopupText { unit = unit, text = text, color = color });
        }

        private string GetResultText(AttackResult[] results)
        {
            bool anyHit = false;
            bool anyKilled = false;
            float damage = 0f;
            foreach (AttackResult result in results)
            {
                damage += result.totalDamage;
                if (result.target != null && result.target.IsDead)
                {
                    anyKilled = true;
                }
                if (result.shotResults == null)
                {
                    continue;
                }
                foreach (ShotResult shot in result.shotResults)
                {
                    if (shot.hit == HitResult.Hit)
                    {
                        anyHit = true;
                    }
                }
            }

            if (anyKilled)
            {
                return "KILLED";
            }
            if (!anyHit)
            {
                return "MISSED";
            }
            return string.Format("{0} DAMAGE", Stats.RoundToInt(damage));
        }
    }
}
