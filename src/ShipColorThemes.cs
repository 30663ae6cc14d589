/*
 * Holds named colour themes, each a saturation value and per-channel curves, set up in an asset
 * and looked up by name. A name-to-theme dictionary is built lazily on the first query and reused
 * afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Derelicts
{
    [System.Serializable]
    public class ShipColorTheme
    {
        public string themeName;
        [Range(0f, 5f)]
        public float saturation;
        public AnimationCurve red;
        public AnimationCurve green;
        public AnimationCurve blue;
    }

    [CreateAssetMenu(menuName = "Derelicts/Ship Color Themes")]
    public class ShipColorThemes : ScriptableObject
    {
        public ShipColorTheme[] colorThemes;

        /// <summary>
        /// Built once on first use, so later changes to colorThemes are not picked up.
        /// </summary>
        private Dictionary<string, ShipColorTheme> _themes;

        private void Initialize()
        {
            _themes = new Dictionary<string, ShipColorTheme>();
            foreach (ShipColorTheme theme in colorThemes)
            {
                // Dictionary.Add throws if two themes share a themeName.
                _themes.Add(theme.themeName, theme);
            }
        }

        public ShipColorTheme GetTheme(string themeName)
        {
            if (_themes == null)
            {
                Initialize();
            }
            // An unknown name returns null rather than throwing.
            return (_themes.ContainsKey(themeName)) ? _themes[themeName] : null;
        }

        public string[] GetThemeNames()
        {
            if (_themes == null)
            {
                Initialize();
            }
            return _themes.Keys.ToArray();
        }
    }
}
