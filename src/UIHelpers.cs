/*
 * Converts UI geometry between screen pixels, canvas space and reference units derived from
 * UIManager.ReferenceResolution, so layout math does not depend on the real screen size. Most
 * methods follow one path: take world corners or points, project them to screen pixels, then
 * divide by Screen.width or Screen.height and multiply by reference units. Projection goes through
 * the canvas's worldCamera in ScreenSpaceCamera mode, or through a null camera otherwise. The rest
 * builds rich-text tooltip strings for items, tick effects and abilities, and all of them share
 * Pluralize for turn counts.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
    public static class UIHelpers
    {
        /// <summary>
        /// Width follows the camera aspect rather than the reference width: a reference height of
        /// 1080 at a 16:10 aspect gives 1728 x 1080.
        /// </summary>
        public static Vector2 ScaledResolution()
        {
            return new Vector2(UIManager.ReferenceResolution.y * Camera.main.aspect, UIManager.ReferenceResolution.y);
        }

        public static Vector2 WorldToLocalPoint(RectTransform rt, Vector3 point, Canvas canvas)
        {
            Vector2 p;
            // With a worldCamera the point is projected through that camera; without one, the null
            // camera takes the world position itself as the screen position, as on an overlay
            // canvas.
            if (canvas.worldCamera != null)
            {
                Vector3 screenPoint = canvas.worldCamera.WorldToScreenPoint(point);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, screenPoint, canvas.worldCamera, out p);
            }
            else
            {
                Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(null, point);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, screenPoint, null, out p);
            }

            return p;
        }

        /// <summary>
        /// Calculate number of rows/columns that can fit into given grid layout group
        /// based on its size and padding.
        /// </summary>
        public static void CalculateGridLayoutDimensions(GridLayoutGroup grid, out int rows, out int columns, bool adjustPadding = false)
        {
            // Sizes are measured in the same aspect-scaled reference units as ScaledResolution, so
            // cellSize, spacing and padding are compared in those units, not pixels. The Canvas
            // must sit on the hierarchy root, or canvas is null and the renderMode check throws.
            RectTransform rt = grid.GetComponent<RectTransform>();
            Vector3[] corners = new Vector3[4];
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so indices 1
            // and 3 are the top-left and bottom-right corners.
            rt.GetWorldCorners(corners);
            Canvas canvas = rt.root.GetComponent<Canvas>();
            Vector3 topLeft;
            Vector3 botRight;

            if (canvas.renderMode == RenderMode.ScreenSpaceCamera)
            {
                Camera cam = canvas.worldCamera;
                topLeft = cam.WorldToScreenPoint(corners[1]);
                botRight = cam.WorldToScreenPoint(corners[3]);
                
            }
            else
            {
                topLeft = RectTransformUtility.WorldToScreenPoint(null, corners[1]);
                botRight = RectTransformUtility.WorldToScreenPoint(null, corners[3]);
            }
            
            Vector2 rr = UIManager.ReferenceResolution;
            // Horizontal reference width; at reference height 1080 and a 16:9 camera this is 1920,
            // so x = 1280 on a 2560-pixel-wide screen maps to 960.
            float ratio = rr.y * Camera.main.aspect;
            
            float screenWidth = botRight.x / Screen.width * ratio - topLeft.x / Screen.width * ratio;
            
            float screenHeight = topLeft.y / Screen.height * rr.y - botRight.y / Screen.height * rr.y;
            
            // Calculate number of rows that can fit into grid
            rows = Mathf.FloorToInt((screenHeight - grid.padding.vertical + grid.spacing.y) / (grid.cellSize.y + grid.spacing.y));

            // Rows above and columns below both add one spacing back because n cells need only
            // n-1 gaps. Example: width 500,
            // horizontal padding 20, cell 100, spacing 10 gives (480 + 10) / 110 = 4.45, so 4
            // columns.
            float screenWidthCellsOnly = screenWidth - grid.padding.horizontal;
            columns = Mathf.FloorToInt((screenWidthCellsOnly + grid.spacing.x) / (grid.cellSize.x + grid.spacing.x));

            if (adjustPadding)
            {
                // The leftover width ignores the old padding and is split evenly into new left and
                // right padding: with the 4 columns above, 500 - 400 - 30 = 70 gives 35 per side.
                // The int cast comes before the division, so 71 also gives 35.
                float remainingHorizontal = screenWidth - (columns * grid.cellSize.x) - ((columns - 1) * grid.spacing.x);
                grid.padding.left = (int)remainingHorizontal / 2;
                grid.padding.right = (int)remainingHorizontal / 2;
            }
        }
        
        /// <summary>
        /// Gets the size in UI units of the RectTransform
        /// </summary>
        public static Vector2 GetRectTransformSize(RectTransform rt)
        {
            // Uses corners 0 and 2, the bottom-left and top-right, so right minus left and top
            // minus bottom both come out positive. x is scaled by the aspect-based width and y by
            // the reference height.
            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            Canvas canvas = rt.root.GetComponent<Canvas>();
            Vector3 topLeft;
            Vector3 botRight;

            if (canvas.renderMode == RenderMode.ScreenSpaceCamera)
            {
                Camera cam = canvas.worldCamera;
                topLeft = cam.WorldToScreenPoint(corners[0]);
                botRight = cam.WorldToScreenPoint(corners[2]);

            }
            else
            {
                topLeft = RectTransformUtility.WorldToScreenPoint(null, corners[0]);
                botRight = RectTransformUtility.WorldToScreenPoint(null, corners[2]);
            }

            Vector2 rr = UIManager.ReferenceResolution;
            float ratio = rr.y * Camera.main.aspect;

            float width = botRight.x / Screen.width * ratio - topLeft.x / Screen.width * ratio;
            float height = botRight.y / Screen.height * rr.y - topLeft.y / Screen.height * rr.y;

            return new Vector2(width, height);
        }
        
        /// <summary>
        /// Transforms a given point (given usually in world space) to a point relative to the given RectTransform.
        /// This function is different as it scales to properly match the reference resolution of the canvas.  UIHelpers.
        /// </summary>
        public static Vector2 TransformPointToRectTransform(Vector2 p, RectTransform rt, Canvas canvas = null)
        {
            // rt only supplies the root Canvas when none is passed. The result is the point's
            // screen position rescaled to aspect-based reference units from the screen's
            // bottom-left, not an offset inside rt.
            if (canvas == null)
            {
                canvas = rt.root.GetComponent<Canvas>();
            }

            Vector2 relativeToScreenSpace;
            if (canvas.renderMode == RenderMode.ScreenSpaceCamera)
            {
                relativeToScreenSpace = canvas.worldCamera.WorldToScreenPoint(p);
            }
            else
            {
                relativeToScreenSpace = RectTransformUtility.WorldToScreenPoint(null, p);
            }

            Vector2 rr = UIManager.ReferenceResolution;
            float ratio = rr.y * Camera.main.aspect;
            float x = relativeToScreenSpace.x / Screen.width * ratio;
            float y = relativeToScreenSpace.y / Screen.height * rr.y;
            return new Vector2(x, y);
        }

        /// <summary>
        /// Transforms the given rect from screen space to canvas space such that its x, y and size fit the reference resolution.
        /// </summary>
        public static Rect TransformRectToReferenceResolution(Rect rect, RectTransform rt, Canvas canvas = null)
        {
            // The rect is read in rt's local space, moved to world space with TransformPoint and
            // then to screen pixels. Unlike the aspect-based methods above, x and width scale by
            // the reference width rr.x over Screen.width.
            if (canvas == null)
            {
                canvas = rt.root.GetComponent<Canvas>();
            }

            Rect newRect = new Rect(rect);
            Vector2 topLeft = new Vector2(newRect.x, newRect.y + newRect.height);     // In order to keep bot left -> top right order, need to use these calculations
            Vector2 botRight = new Vector2(newRect.x + newRect.width, newRect.y);
            topLeft = rt.TransformPoint(topLeft);
            botRight = rt.TransformPoint(botRight);
            if (canvas.renderMode == RenderMode.ScreenSpaceCamera)
            {
                topLeft = canvas.worldCamera.WorldToScreenPoint(topLeft);
                botRight = canvas.worldCamera.WorldToScreenPoint(botRight);
            }
            else
            {
                topLeft = RectTransformUtility.WorldToScreenPoint(null, topLeft);
                botRight = RectTransformUtility.WorldToScreenPoint(null, botRight);
            }

            Vector2 rr = UIManager.ReferenceResolution;
            // x comes from the left edge and y from the bottom edge, so the result keeps a
            // bottom-left origin. Example: reference 1920 x 1080 on a 3840 x 2160 screen halves
            // everything, so a rect 400 pixels wide becomes 200 units wide.
            newRect.x = topLeft.x / Screen.width * rr.x;
            newRect.y = botRight.y / Screen.height * rr.y;
            newRect.width = (botRight.x - topLeft.x) / Screen.width * rr.x;
            newRect.height = (topLeft.y - botRight.y) / Screen.height * rr.y;
            return newRect;
        }

        /// <summary>
        /// Returns the rect of the given rect transform based on the reference resolution, NOT the actual screen size.
        /// </summary>
        public static Rect RectTransformToReferenceResolution(RectTransform rt, Canvas canvas = null)
        {
            // Same scaling as TransformRectToReferenceResolution, but it starts from rt's own
            // world corners, top-left (1) and bottom-right (3), instead of a local rect.
            if (canvas == null)
            {
                canvas = rt.root.GetComponent<Canvas>();
            }

            Rect newRect = new Rect();
            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            Vector2 topLeft;
            Vector2 botRight;
            if (canvas.renderMode == RenderMode.ScreenSpaceCamera)
            {
                topLeft = canvas.worldCamera.WorldToScreenPoint(corners[1]);
                botRight = canvas.worldCamera.WorldToScreenPoint(corners[3]);
            }
            else
            {
                topLeft = RectTransformUtility.WorldToScreenPoint(null, corners[1]);
                botRight = RectTransformUtility.WorldToScreenPoint(null, corners[3]);
            }

            Vector2 rr = UIManager.ReferenceResolution;
            newRect.x = topLeft.x / Screen.width * rr.x;
            newRect.y = botRight.y / Screen.height * rr.y;
            newRect.width = (botRight.x - topLeft.x) / Screen.width * rr.x;
            newRect.height = (topLeft.y - botRight.y) / Screen.height * rr.y;
            return newRect;
        }

        public static string GetItemDetailsText(InventoryItem item)
        {
            StringBuilder sb = new StringBuilder();
            // Equipment gets a coloured header line: the level, then the equipment type name, then
            // Mod for non-core items; core items leave that last slot empty.
            if (item.IsEquipment)
            {
                sb.Append(string.Format("<color=#a94976>Level {0} {1} {2}</color>\n", item.Level, item.EquipmentType.Entry.Name, item.IsCore ? string.Empty : "Mod"));
            }
            sb.Append(item.Description);

            if (item.IsEquipment)
            {
                ReplaceCardsProperty replaceCards = item.GetProperty<ReplaceCardsProperty>();
                // Each replacement adds one line with the old and new card names from
                // Card.GetCardName. The block is wrapped in blank lines only when at least one
                // replacement exists.
                if (replaceCards != null && replaceCards.ReplaceCards.Count > 0)
                {
                    sb.Append("\n");
                    foreach (EquipmentReplaceCard replacement in replaceCards.ReplaceCards)
                    {
                        string cardName = Card.GetCardName(replacement.cardId1);
                        string newCardName = Card.GetCardName(replacement.cardId2);
                        sb.Append(string.Format("Changes <color=#3a5777>{0}</color> cards\n in this weapon to <color=#3a5777>{1}</color>\n", cardName, newCardName));
                    }
                    sb.Append("\n");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Only two effect kinds produce text. Any other ITickEffect returns an empty string, as
        /// does a UnitEffect without a description or icon, or a StatModifier flagged to hide its
        /// description or icon.
        /// </summary>
        public static string GetEffectDetailsText(ITickEffect effect)
        {
            StringBuilder sb = new StringBuilder();
            if (effect is UnitEffect)
            {
                UnitEffect ue = (UnitEffect)effect;
                if (!string.IsNullOrEmpty(ue.description) && ue.iconType != StatusIconType.None)
                {
                    sb.Append(string.Format("{0}: {1}", ue.CardName, ue.description));
                    // A TurnsLeft of -1 drops the duration suffix; otherwise 1 renders as " (1
                    // turn)" and 3 as " (3 turns)".
                    if (effect.TurnsLeft != -1)
                    {
                        sb.Append(string.Format(" ({0})", Pluralize(ue.TurnsLeft, "turn")));
                    }
                    sb.Append("\n");
                }
            }
            else if (effect is StatModifier)
            {
                StatModifier mod = (StatModifier)effect;
                if ((mod.Flags & StatModifierFlags.HideDescription) == 0 && (mod.Flags & StatModifierFlags.HideIcon) == 0)
                {
                    // Without a source description only the modifier's own string form is shown;
                    // with one, it reads "description: modifier".
                    if (string.IsNullOrEmpty(mod.Source.Description))
                    {
                        sb.Append(string.Format("{0}", mod));
                    }
                    else
                    {
                        sb.Append(string.Format("{0}: {1}", mod.Source.Description, mod));
                    }

                    if (mod.TurnsLeft != -1)
                    {
                        sb.Append(string.Format(" ({0})", Pluralize(mod.TurnsLeft, "turn")));
                    }
                    sb.Append("\n");
                }
            }

            return sb.ToString();
        }

        public static string GetAbilityDetailsText(CharacterAbility ability, int rank, bool nextRank)
        {
            StringBuilder sb = new StringBuilder();
            // The colour tag spans the header and the rank line and closes after a blank line, so
            // the text from GetDescription(rank) stays uncoloured.
            sb.Append("<color=#a94976>");
            sb.Append(string.Format("Level {0} {1} Ability\n", ability.Level, ability.Tree.Entry.Name));
            // Rank 0 leaves out the rank line; nextRank adds the NEXT prefix, giving for example
            // "NEXT RANK: 2/3".
            if (rank > 0)
            {
                if (nextRank) sb.Append("NEXT ");
                sb.Append(string.Format("RANK: {0}/{1}\n", rank, ability.NumberOfRanks));
            }
            sb.Append("\n</color>");
            sb.Append(ability.GetDescription(rank));

            return sb.ToString();
        }

        public static string Pluralize(int number, string text, bool caps = false)
        {
            string suffix = caps ? "S" : "s";
            // Every number except 1 gets the suffix, so 0 turns, 1 turn, 2 turns, and -1 is plural
            // too; caps makes the suffix an upper-case S.
            return string.Format("{0} {1}{2}", number, text, number != 1 ? suffix : string.Empty);
        }
    }
}
