/*
 * Builds at runtime an upgrade panel for a stone generator that sits beside the inventory window,
 * and keeps it in step with the generator and the player's items. Open creates the single shared
 * instance on first use, attaches the generator and starts a fade-in. Update then animates the
 * panel, closes it when the inventory hides or the player moves more than 6 units away, and
 * re-counts offerings every 0.4 seconds. RefreshUI rebuilds the tabs, showcase text and
 * requirement rows for the selected branch, and RefreshRequirementValues fills in counts and the
 * button state. OnUpgradeClicked consumes the offerings before requesting the upgrade, and every
 * widget is built in code from generated sprites and fonts found among loaded assets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ArcadeStoneGenerator.UI
{
    public class StoneGeneratorUI : MonoBehaviour
    {
        /// <summary>
        /// Panel shared by the static API; EnsureCreated makes it only while this is null, and
        /// later opens reuse it.
        /// </summary>
        private static StoneGeneratorUI _instance;
        /// <summary>
        /// Generator being shown; it is set by Open and cleared by Close, so IsOpen and the refresh
        /// methods stop once it is null.
        /// </summary>
        private StoneGenerator _currentGenerator;
        private RectTransform _panelRect;
        private RectTransform _contentRect;
        private CanvasGroup _canvasGroup;
        /// <summary>
        /// Unscaled time of the last requirement re-count; Open resets it to zero so the next
        /// Update re-counts unless the game started less than 0.4 s ago.
        /// </summary>
        private float _lastDynamicRefresh = 0f;

        // Branch selection state
        private UpgradeBranch _selectedBranch = UpgradeBranch.Speed;

        // Tab UI nodes
        private BranchTabUI _speedTab;
        private BranchTabUI _capTab;
        private BranchTabUI _yieldTab;

        // Showcase panel nodes
        private TMP_Text _branchTitleText;
        private TMP_Text _branchSubtitleText;
        private TMP_Text _branchComparisonText;

        // Requirements panel nodes
        private GameObject _reqSectionObj;
        private TMP_Text _reqTitleText;
        private GameObject _reqContainer;
        /// <summary>
        /// Exists only while the selected branch is at max level; RefreshUI destroys it when a
        /// non-max branch is shown, and CreateMaxMessage will not make a second one.
        /// </summary>
        private GameObject _maxMsgObj;

        // Action Button nodes
        private Button _upgradeButton;
        private TMP_Text _upgradeButtonText;
        private TMP_Text _upgradeButtonSubText;
        private Image _upgradeButtonBg;

        /// <summary>
        /// Progress of the open fade from 0 to 1; starting at 1 means no fade runs until Open sets
        /// it to 0.
        /// </summary>
        private float _openAnim = 1f;

        // Palette colors
        private static readonly Color Gold = new Color(0.85f, 0.68f, 0.32f);
        private static readonly Color GoldBright = new Color(1f, 0.88f, 0.5f);
        private static readonly Color GoldDim = new Color(0.55f, 0.42f, 0.22f);
        private static readonly Color CardDark = new Color(0.12f, 0.09f, 0.06f, 0.9f);
        private static readonly Color TabSelected = new Color(0.78f, 0.6f, 0.25f, 1f);
        private static readonly Color TabNormal = new Color(0.16f, 0.12f, 0.08f, 0.88f);
        private static readonly Color TextMuted = new Color(0.78f, 0.72f, 0.6f);
        private static readonly Color Parchment = new Color(0.95f, 0.91f, 0.8f);
        private static readonly Color Green = new Color(0.45f, 0.9f, 0.45f);
        private static readonly Color Red = new Color(0.95f, 0.4f, 0.35f);
        private static readonly Color VaultGold = new Color(1f, 0.82f, 0.3f);
        private static readonly Color DrawerBlue = new Color(0.55f, 0.78f, 1f);

        private static readonly Color DarkText = new Color(0.14f, 0.09f, 0.03f);

        /// <summary>
        /// Handles to one branch tab so UpdateTabStyle can recolor and relabel it; BranchName is
        /// the label prefix rewritten on each refresh.
        /// </summary>
        private class BranchTabUI
        {
            public GameObject Root;
            public Image Bg;
            public Outline Outline;
            public Image Icon;
            public TMP_Text Label;
            public string BranchName;
        }

        /// <summary>
        /// Handles to one requirement row, kept so RefreshRequirementValues can update colors,
        /// counts and the bar width in place without rebuilding the row.
        /// </summary>
        private class RequirementRowUI
        {
            public GameObject Root;
            public Image Bg;
            public Outline Outline;
            public Image Accent;
            public Image ProgressFill;
            public RectTransform ProgressFillRect;
            public TMP_Text StatusValue;
            public TMP_Text StatusTag;
            public TMP_Text SourceText;
        }

        /// <summary>
        /// Rows in the same order as the next tier's Requirements list; RefreshRequirementValues
        /// pairs the two by index.
        /// </summary>
        private readonly List<RequirementRowUI> _reqRows = new List<RequirementRowUI>();

        /// <summary>
        /// True only when the panel exists, is active and has a generator; a hidden panel or one
        /// cleared by Close reports false.
        /// </summary>
        public static bool IsOpen
        {
            get { return _instance != null && _instance.gameObject.activeSelf && _instance._currentGenerator != null; }
        }

        /// <summary>
        /// Does nothing without a generator or an inventory window. The inventory is shown first
        /// because Update closes the panel whenever the inventory is not visible. Alpha 0 and scale
        /// 0.98 match the start of the fade that Update plays once _openAnim is reset.
        /// SetAsLastSibling draws the panel over its siblings, and AlignPosition runs on every open
        /// so the panel follows the inventory's current layout.
        /// </summary>
        public static void Open(StoneGenerator generator)
        {
            if (generator == null || InventoryGui.instance == null)
                return;

            InventoryGui.instance.Show(null, 1);
            // The inventory was checked above, so EnsureCreated reaches its creation step and
            // _instance is set before the lines below use it.
            EnsureCreated();
            _instance._currentGenerator = generator;
            _instance._openAnim = 0f;
            _instance._lastDynamicRefresh = 0f;
            _instance.gameObject.SetActive(true);
            _instance.transform.SetAsLastSibling();
            _instance.AlignPosition();
            _instance._canvasGroup.alpha = 0f;
            _instance._panelRect.localScale = Vector3.one * 0.98f;
            _instance.RefreshUI();
        }

        /// <summary>
        /// Keeps the object for reuse and only deactivates it; clearing the generator makes later
        /// refreshes return early.
        /// </summary>
        public static void Close()
        {
            if (_instance == null) return;
            _instance._currentGenerator = null;
            _instance.gameObject.SetActive(false);
        }

        /// <summary>
        /// Rebuilds the whole panel whichever branch changed, and only while the panel is visible.
        /// </summary>
        public static void OnBranchUpgraded(UpgradeBranch branch, int newLevel)
        {
            if (_instance == null || !_instance.gameObject.activeSelf) return;
            _instance.RefreshUI();
        }

        /// <summary>
        /// Copies anchors and scale from the inventory container, else from the player inventory
        /// rect, else uses a top-left anchor, so the anchored position computed below is in the
        /// same frame as the rect being followed. The pivot is set to the top-left corner so x and
        /// y place the panel's left and top edges, and the size is fixed at 610 by 530.
        /// </summary>
        private void AlignPosition()
        {
            InventoryGui inv = InventoryGui.instance;
            RectTransform containerRect = inv != null ? inv.m_container : null;
            RectTransform playerRect = inv != null ? inv.m_player : null;

            if (containerRect != null)
            {
                _panelRect.anchorMin = containerRect.anchorMin;
                _panelRect.anchorMax = containerRect.anchorMax;
                _panelRect.localScale = containerRect.localScale;
            }
            else if (playerRect != null)
            {
                _panelRect.anchorMin = playerRect.anchorMin;
                _panelRect.anchorMax = playerRect.anchorMax;
                _panelRect.localScale = playerRect.localScale;
            }
            else
            {
                _panelRect.anchorMin = new Vector2(0f, 1f);
                _panelRect.anchorMax = new Vector2(0f, 1f);
                _panelRect.localScale = Vector3.one;
            }

            _panelRect.pivot = new Vector2(0f, 1f);

            // x starts at 30 and is raised to the followed rect's left edge. anchoredPosition
            // marks that rect's pivot, so subtracting width times pivot.x reaches its left side.
            // Example: x 400, width 500 and pivot 0.5 give 400 - 250 = 150, so the panel starts at
            // 150. A pivot of 0.05 or less counts as already left-aligned.
            float x = 30f;
            if (containerRect != null)
            {
                float rightEdge = containerRect.anchoredPosition.x;
                if (containerRect.pivot.x > 0.05f)
                {
                    rightEdge -= containerRect.sizeDelta.x * containerRect.pivot.x;
                }
                x = Mathf.Max(x, rightEdge);
            }
            else if (playerRect != null)
            {
                float rightEdge = playerRect.anchoredPosition.x;
                if (playerRect.pivot.x > 0.05f)
                {
                    rightEdge -= playerRect.sizeDelta.x * playerRect.pivot.x;
                }
                x = Mathf.Max(x, rightEdge);
            }

            // Align the panel's top edge
            float y = 0f;
            // With a container, its pivot y is moved up to its top edge. Example: y -100, height
            // 600 and pivot 0.5 give -100 + 300 = 200. A pivot of 0.95 or more counts as already
            // top-aligned.
            if (containerRect != null)
            {
                y = containerRect.anchoredPosition.y;
                if (containerRect.pivot.y < 0.95f)
                {
                    y += containerRect.sizeDelta.y * (1f - containerRect.pivot.y);
                }
            }
            else if (playerRect != null)
            {
                // With only the player rect, y goes to that rect's bottom edge and then 15 units
                // lower, so the panel hangs below it. Example: y 50, height 400 and pivot 0.5 give
                // 50 - 200 - 15 = -165.
                y = playerRect.anchoredPosition.y;
                if (playerRect.pivot.y > 0.05f)
                {
                    y -= playerRect.sizeDelta.y * playerRect.pivot.y;
                }
                y -= 15f;
            }
            else
            {
                // Without either rect, the panel's top sits 420 units below the top-left anchor.
                y = -420f;
            }

            _panelRect.anchoredPosition = new Vector2(x, y);

            _panelRect.sizeDelta = new Vector2(610f, 530f);
        }

        /// <summary>
        /// Runs the fade first, then either closes the panel or re-counts requirements at a
        /// throttled rate.
        /// </summary>
        private void Update()
        {
            if (_instance == null || !_instance.gameObject.activeSelf)
                return;

            if (_openAnim < 1f)
            {
                // The fade advances 7 per unscaled second, so it completes in about 0.14 s even
                // while game time is paused. At 60 frames per second each frame adds about 0.117,
                // so it takes about nine frames. SmoothStep eases both the alpha and the scale
                // from 0.98 to 1.
                _openAnim = Mathf.Clamp01(_openAnim + Time.unscaledDeltaTime * 7f);
                float t = Mathf.SmoothStep(0f, 1f, _openAnim);
                _canvasGroup.alpha = t;
                _panelRect.localScale = Vector3.one * Mathf.Lerp(0.98f, 1f, t);
            }

            // Closes when the generator or the local player is gone, the inventory is hidden, or
            // the player is more than 6 units from the generator. Otherwise only the item counts
            // are refreshed, at most once every 0.4 s, so the rows are not rebuilt each frame.
            if (_currentGenerator == null || Player.m_localPlayer == null || !InventoryGui.IsVisible() || Vector3.Distance(Player.m_localPlayer.transform.position, _currentGenerator.transform.position) > 6f)
            {
                Close();
            }
            else if (Time.unscaledTime - _lastDynamicRefresh > 0.4f)
            {
                _lastDynamicRefresh = Time.unscaledTime;
                RefreshRequirementValues();
            }
        }

        /// <summary>
        /// Creates the panel once, parented to the inventory container's parent, or to the
        /// inventory itself, so it shares the container's layout frame. BuildUI runs while the
        /// object is active, and the object is then hidden until Open activates it.
        /// </summary>
        private static void EnsureCreated()
        {
            if (_instance != null) return;
            InventoryGui inv = InventoryGui.instance;
            if (inv == null) return;

            Transform root = inv.m_container != null ? inv.m_container.parent : inv.transform;
            GameObject go = new GameObject("ArcadeStoneGenerator_UI", typeof(RectTransform));
            go.transform.SetParent(root, false);
            _instance = go.AddComponent<StoneGeneratorUI>();
            _instance.BuildUI();
            go.SetActive(false);
        }

        private void BuildUI()
        {
            // The root RectTransform is the panel itself; the CanvasGroup lets Update fade all
            // children together and lets the panel take clicks.
            _panelRect = (RectTransform)transform;
            _canvasGroup = gameObject.AddComponent<CanvasGroup>();
            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.interactable = true;
            AlignPosition();

            // Content is inset 36 left and right, 18 at the bottom and 16 at the top, so inside
            // the 610 by 530 panel it measures 538 by 496. The 538-wide tabs, showcase and
            // requirement section fill that width exactly.
            GameObject contentGo = CreateUIObject("Content", _panelRect);
            _contentRect = (RectTransform)contentGo.transform;
            _contentRect.anchorMin = Vector2.zero;
            _contentRect.anchorMax = Vector2.one;
            _contentRect.offsetMin = new Vector2(36f, 18f);
            _contentRect.offsetMax = new Vector2(-36f, -16f);

            // Uses a loaded panel sprite as a sliced frame when one is found, otherwise a flat
            // brown fill on the generated white sprite.
            Image panelBg = gameObject.AddComponent<Image>();
            Sprite nativePanelSprite = GetNativePanelSprite();
            if (nativePanelSprite != null)
            {
                panelBg.sprite = nativePanelSprite;
                panelBg.type = Image.Type.Sliced;
                panelBg.color = Color.white;
            }
            else
            {
                panelBg.sprite = WhiteSprite;
                panelBg.color = new Color(0.24f, 0.17f, 0.1f, 0.98f);
            }

            Shadow panelShadow = gameObject.AddComponent<Shadow>();
            panelShadow.effectColor = new Color(0f, 0f, 0f, 0.5f);
            panelShadow.effectDistance = new Vector2(4f, -4f);

            TMP_FontAsset norseFont = GetNorseFont();
            TMP_FontAsset bodyFont = GetBodyFont();

            // These builders fill the fields that RefreshUI later writes to, so all of them must
            // run before the first RefreshUI. From the top of the content: tabs at 0 to 44,
            // showcase at 50 to 122, requirements at 128 to 408, and the 54-high button pinned to
            // the bottom of the 496-high content.
            BuildTabs(norseFont, bodyFont);
            BuildShowcase(norseFont, bodyFont);
            BuildRequirementsSection(norseFont, bodyFont);
            BuildActionButton(norseFont, bodyFont);
            CreateCornerOrnaments(_panelRect);
        }

        private void BuildTabs(TMP_FontAsset titleFont, TMP_FontAsset bodyFont)
        {
            // Tabs are 172 wide and centred at -180, 0 and 180, which leaves 8 units between them
            // and spans plus or minus 266 inside the 538-wide row.
            GameObject tabsContainer = CreateUIObject("TabsRow", _contentRect);
            RectTransform tabsRect = (RectTransform)tabsContainer.transform;
            tabsRect.anchorMin = new Vector2(0.5f, 1f);
            tabsRect.anchorMax = new Vector2(0.5f, 1f);
            tabsRect.pivot = new Vector2(0.5f, 1f);
            tabsRect.sizeDelta = new Vector2(538, 44);
            tabsRect.anchoredPosition = new Vector2(0, 0);

            // One tab button per upgrade branch
            _speedTab = CreateTab(tabsRect, -180f, UpgradeBranch.Speed, "SPEED", "PickaxeIron", titleFont);
            _capTab = CreateTab(tabsRect, 0f, UpgradeBranch.Capacity, "CAPACITY", "Stone", titleFont);
            _yieldTab = CreateTab(tabsRect, 180f, UpgradeBranch.Yield, "YIELD", "SurtlingCore", titleFont);
        }

        /// <summary>
        /// Builds one tab button whose click selects its branch and rebuilds the panel. The lambda
        /// captures branch for each call, so each tab keeps its own value. Returns the handles that
        /// UpdateTabStyle uses.
        /// </summary>
        private BranchTabUI CreateTab(RectTransform parent, float centerX, UpgradeBranch branch, string label, string iconPrefab, TMP_FontAsset font)
        {
            GameObject btnGo = CreateUIObject("Tab_" + label, parent);
            RectTransform btnRect = (RectTransform)btnGo.transform;
            btnRect.anchorMin = new Vector2(0.5f, 0.5f);
            btnRect.anchorMax = new Vector2(0.5f, 0.5f);
            btnRect.pivot = new Vector2(0.5f, 0.5f);
            btnRect.sizeDelta = new Vector2(172, 42);
            btnRect.anchoredPosition = new Vector2(centerX, 0f);

            Image bg = btnGo.AddComponent<Image>();
            bg.color = TabNormal;

            Outline outline = btnGo.AddComponent<Outline>();
            outline.effectColor = GoldDim;
            outline.effectDistance = new Vector2(1f, -1f);

            Button btn = btnGo.AddComponent<Button>();
            btn.targetGraphic = bg;
            // Hover and press tints multiply the background color, with 1.15 brightening and 0.85
            // darkening; the upgrade button uses the same values.
            ConfigureButtonColors(btn, Color.white, new Color(1.15f, 1.15f, 1.15f, 1f), new Color(0.85f, 0.85f, 0.85f, 1f));
            btn.onClick.AddListener(() => {
                _selectedBranch = branch;
                RefreshUI();
            });

            // Item icon on the left
            GameObject iconGo = CreateUIObject("Icon", btnRect);
            RectTransform iconRect = (RectTransform)iconGo.transform;
            iconRect.anchorMin = new Vector2(0f, 0.5f);
            iconRect.anchorMax = new Vector2(0f, 0.5f);
            iconRect.pivot = new Vector2(0f, 0.5f);
            iconRect.sizeDelta = new Vector2(24, 24);
            iconRect.anchoredPosition = new Vector2(10, 0);
            Image iconImg = iconGo.AddComponent<Image>();
            // Only the speed tab tries fallbacks, taking the first of three pickaxe prefabs that
            // yields an icon; a null sprite leaves the icon blank.
            iconImg.sprite = iconPrefab == "PickaxeIron" ? GetItemIcon("PickaxeIron") ?? GetItemIcon("PickaxeAntler") ?? GetItemIcon("PickaxeStone") : GetItemIcon(iconPrefab);
            iconImg.preserveAspect = true;
            iconImg.color = Color.white;
            iconImg.raycastTarget = false;

            // Label text
            TMP_Text lbl = CreateText(btnRect, "Label", font, 14f, Parchment, TextAlignmentOptions.MidlineLeft);
            // The label starts 38 from the left to clear the 24-wide icon placed at 10. The "Lv.1"
            // text is a placeholder that UpdateTabStyle replaces on the first refresh.
            RectTransform lblRect = (RectTransform)lbl.transform;
            lblRect.anchorMin = new Vector2(0f, 0f);
            lblRect.anchorMax = new Vector2(1f, 1f);
            lblRect.pivot = new Vector2(0f, 0.5f);
            lblRect.offsetMin = new Vector2(38, 0);
            lblRect.offsetMax = new Vector2(-6, 0);
            lbl.text = label + " <color=#fbbf24>Lv.1</color>";
            lbl.fontStyle = FontStyles.Bold;
            lbl.characterSpacing = 1f;

            return new BranchTabUI
            {
                Root = btnGo,
                Bg = bg,
                Outline = outline,
                Icon = iconImg,
                Label = lbl,
                BranchName = label
            };
        }

        /// <summary>
        /// Card with the title and subtitle stacked from its top edge and the comparison line
        /// pinned to its bottom; RefreshUI writes all three texts.
        /// </summary>
        private void BuildShowcase(TMP_FontAsset titleFont, TMP_FontAsset bodyFont)
        {
            GameObject showcaseGo = CreateUIObject("ShowcaseCard", _contentRect);
            RectTransform showcaseRect = (RectTransform)showcaseGo.transform;
            showcaseRect.anchorMin = new Vector2(0.5f, 1f);
            showcaseRect.anchorMax = new Vector2(0.5f, 1f);
            showcaseRect.pivot = new Vector2(0.5f, 1f);
            showcaseRect.sizeDelta = new Vector2(538, 72);
            showcaseRect.anchoredPosition = new Vector2(0, -50f);

            Image bg = showcaseGo.AddComponent<Image>();
            bg.color = CardDark;

            Outline outline = showcaseGo.AddComponent<Outline>();
            outline.effectColor = new Color(0.48f, 0.38f, 0.22f, 0.9f);
            outline.effectDistance = new Vector2(1.5f, -1.5f);

            // Title
            _branchTitleText = CreateText(showcaseRect, "Title", titleFont, 16f, GoldBright, TextAlignmentOptions.Center);
            RectTransform titleRect = (RectTransform)_branchTitleText.transform;
            titleRect.anchorMin = new Vector2(0f, 1f);
            titleRect.anchorMax = new Vector2(1f, 1f);
            titleRect.pivot = new Vector2(0.5f, 1f);
            titleRect.sizeDelta = new Vector2(0, 22);
            titleRect.anchoredPosition = new Vector2(0, -5);
            _branchTitleText.fontStyle = FontStyles.Bold;
            _branchTitleText.characterSpacing = 1.5f;

            // Subtitle
            _branchSubtitleText = CreateText(showcaseRect, "Subtitle", bodyFont, 11f, TextMuted, TextAlignmentOptions.Center);
            RectTransform subRect = (RectTransform)_branchSubtitleText.transform;
            subRect.anchorMin = new Vector2(0f, 1f);
            subRect.anchorMax = new Vector2(1f, 1f);
            subRect.pivot = new Vector2(0.5f, 1f);
            subRect.sizeDelta = new Vector2(0, 16);
            subRect.anchoredPosition = new Vector2(0, -26);

            // Value Comparison line
            _branchComparisonText = CreateText(showcaseRect, "Comparison", bodyFont, 14f, Parchment, TextAlignmentOptions.Center);
            RectTransform compRect = (RectTransform)_branchComparisonText.transform;
            compRect.anchorMin = new Vector2(0f, 0f);
            compRect.anchorMax = new Vector2(1f, 0f);
            compRect.pivot = new Vector2(0.5f, 0f);
            compRect.sizeDelta = new Vector2(0, 24);
            compRect.anchoredPosition = new Vector2(0, 4);
            _branchComparisonText.fontStyle = FontStyles.Bold;
        }

        /// <summary>
        /// The rows container is inset 30 from the top to clear the 24-high title and the underline
        /// 24 units below the top edge. The layout group sizes each row from its LayoutElement.
        /// With 242 units of height and 5 spacing, four 44-high rows take 191 units and five take
        /// 240.
        /// </summary>
        private void BuildRequirementsSection(TMP_FontAsset titleFont, TMP_FontAsset bodyFont)
        {
            _reqSectionObj = CreateUIObject("ReqSection", _contentRect);
            RectTransform sectRect = (RectTransform)_reqSectionObj.transform;
            sectRect.anchorMin = new Vector2(0.5f, 1f);
            sectRect.anchorMax = new Vector2(0.5f, 1f);
            sectRect.pivot = new Vector2(0.5f, 1f);
            sectRect.sizeDelta = new Vector2(538, 280);
            sectRect.anchoredPosition = new Vector2(0, -128f);

            Image sectBg = _reqSectionObj.AddComponent<Image>();
            sectBg.color = new Color(0.08f, 0.06f, 0.04f, 0.65f);

            Outline sectOutline = _reqSectionObj.AddComponent<Outline>();
            sectOutline.effectColor = new Color(0.45f, 0.35f, 0.18f, 0.75f);
            sectOutline.effectDistance = new Vector2(1f, -1f);

            // Section Title
            _reqTitleText = CreateText(sectRect, "ReqTitle", titleFont, 13f, Gold, TextAlignmentOptions.Center);
            RectTransform reqTitleRect = (RectTransform)_reqTitleText.transform;
            reqTitleRect.anchorMin = new Vector2(0f, 1f);
            reqTitleRect.anchorMax = new Vector2(1f, 1f);
            reqTitleRect.pivot = new Vector2(0.5f, 1f);
            reqTitleRect.sizeDelta = new Vector2(0, 24);
            reqTitleRect.anchoredPosition = new Vector2(0, -3);
            _reqTitleText.fontStyle = FontStyles.Bold;
            _reqTitleText.characterSpacing = 1.5f;

            // Draws a one-unit line; CreateLine multiplies the tint's 0.25 alpha by the 1 passed
            // here, so the line keeps 0.25 alpha.
            CreateLine(sectRect, "TitleUnderline", 1f, 1f, new Color(0.85f, 0.65f, 0.25f, 0.25f), 14f, 14f);

            // Container rows
            _reqContainer = CreateUIObject("Rows", sectRect);
            RectTransform rowsRect = (RectTransform)_reqContainer.transform;
            rowsRect.anchorMin = Vector2.zero;
            rowsRect.anchorMax = Vector2.one;
            rowsRect.offsetMin = new Vector2(10, 8);
            rowsRect.offsetMax = new Vector2(-10, -30);

            VerticalLayoutGroup vlg = _reqContainer.AddComponent<VerticalLayoutGroup>();
            vlg.spacing = 5f;
            vlg.padding = new RectOffset(0, 0, 0, 0);
            vlg.childForceExpandWidth = true;
            vlg.childForceExpandHeight = false;
            vlg.childControlWidth = true;
            vlg.childControlHeight = true;
        }

        /// <summary>
        /// The button is anchored to the content's bottom. The main text uses the top 56 percent
        /// and the subtext the bottom 42 percent, with a small gap between them. UpdateButtonState
        /// and SetButtonMaxed overwrite the placeholder subtext.
        /// </summary>
        private void BuildActionButton(TMP_FontAsset titleFont, TMP_FontAsset bodyFont)
        {
            GameObject actionGo = CreateUIObject("UpgradeBtn", _contentRect);
            RectTransform actionRect = (RectTransform)actionGo.transform;
            actionRect.anchorMin = new Vector2(0.5f, 0f);
            actionRect.anchorMax = new Vector2(0.5f, 0f);
            actionRect.pivot = new Vector2(0.5f, 0f);
            actionRect.sizeDelta = new Vector2(490, 54);
            actionRect.anchoredPosition = new Vector2(0, 0);

            _upgradeButtonBg = actionGo.AddComponent<Image>();
            _upgradeButtonBg.sprite = GradientGoldSprite;
            _upgradeButtonBg.type = Image.Type.Simple;
            _upgradeButtonBg.color = Color.white;

            Outline btnOutline = actionGo.AddComponent<Outline>();
            btnOutline.effectColor = new Color(0.40f, 0.28f, 0.12f, 0.95f);
            btnOutline.effectDistance = new Vector2(1.5f, -1.5f);

            Shadow btnShadow = actionGo.AddComponent<Shadow>();
            btnShadow.effectColor = new Color(0f, 0f, 0f, 0.6f);
            btnShadow.effectDistance = new Vector2(2f, -2f);

            _upgradeButton = actionGo.AddComponent<Button>();
            _upgradeButton.targetGraphic = _upgradeButtonBg;
            ConfigureButtonColors(_upgradeButton, Color.white, new Color(1.15f, 1.15f, 1.15f, 1f), new Color(0.85f, 0.85f, 0.85f, 1f));
            _upgradeButton.onClick.AddListener(OnUpgradeClicked);

            _upgradeButtonText = CreateText(actionRect, "Main", titleFont, 16f, DarkText, TextAlignmentOptions.Center);
            RectTransform txtRect = (RectTransform)_upgradeButtonText.transform;
            txtRect.anchorMin = new Vector2(0f, 0.44f);
            txtRect.anchorMax = new Vector2(1f, 1f);
            txtRect.offsetMin = new Vector2(10, 0);
            txtRect.offsetMax = new Vector2(-10, -4);
            _upgradeButtonText.fontStyle = FontStyles.Bold;
            _upgradeButtonText.characterSpacing = 1.5f;

            _upgradeButtonSubText = CreateText(actionRect, "Sub", bodyFont, 11f, new Color(0.2f, 0.12f, 0.05f, 0.88f), TextAlignmentOptions.Center);
            RectTransform subTxtRect = (RectTransform)_upgradeButtonSubText.transform;
            subTxtRect.anchorMin = new Vector2(0f, 0f);
            subTxtRect.anchorMax = new Vector2(1f, 0.42f);
            subTxtRect.offsetMin = new Vector2(10, 3);
            subTxtRect.offsetMax = new Vector2(-10, 0);
            _upgradeButtonSubText.text = "Click to channel offerings into generator";
        }

        /// <summary>
        /// Fully rebuilds the panel for the selected branch: tab styles and levels, showcase text,
        /// then either the max-level view or fresh requirement rows. With no generator or local
        /// player it returns early and leaves the previous contents.
        /// </summary>
        private void RefreshUI()
        {
            if (_currentGenerator == null || Player.m_localPlayer == null)
                return;

            // Get actual branch levels and show them in tabs
            int speedLv = _currentGenerator.GetSpeedLevel();
            int capLv = _currentGenerator.GetCapacityLevel();
            int yieldLv = _currentGenerator.GetYieldLevel();

            UpdateTabStyle(_speedTab, UpgradeBranch.Speed, speedLv);
            UpdateTabStyle(_capTab, UpgradeBranch.Capacity, capLv);
            UpdateTabStyle(_yieldTab, UpgradeBranch.Yield, yieldLv);

            // At max, nextInfo reuses the current tier so no info is requested for a level past
            // the maximum. Otherwise a branch at level 2 shows the level-3 requirements and title.
            int currentBranchLevel = _currentGenerator.GetBranchLevel(_selectedBranch);
            bool isMax = currentBranchLevel >= StoneGeneratorTiers.MaxLevel;
            int nextLevel = currentBranchLevel + 1;

            BranchTierInfo currentInfo = StoneGeneratorTiers.GetBranchInfo(_selectedBranch, currentBranchLevel);
            BranchTierInfo nextInfo = isMax ? currentInfo : StoneGeneratorTiers.GetBranchInfo(_selectedBranch, nextLevel);

            // Update Header Showcase
            _branchTitleText.text = _selectedBranch.ToString().ToUpper() + " • " + currentInfo.Title;
            _branchSubtitleText.text = currentInfo.Subtitle;

            if (isMax)
            {
                // Max view: shows the peak output, removes the rows, adds the message once and
                // disables the button.
                _branchComparisonText.text = "<color=#fbbf24>★ MAX LEVEL (APEX) ★</color> Peak Output: <b>" + currentInfo.ValueDisplay + "</b>";
                _reqTitleText.text = "APEX ESSENCE ATTAINED";

                ClearRequirementRows();
                CreateMaxMessage();
                SetButtonMaxed();
            }
            else
            {
                _branchComparisonText.text = "Current: <b>" + currentInfo.ValueDisplay + "</b>   ➔   <color=#fbbf24>Next: <b>" + nextInfo.ValueDisplay + "</b></color>";
                _reqTitleText.text = string.Format("REQUIRED OFFERINGS (LEVEL {0})", nextLevel);

                // A max message left from a previously shown branch is removed before the rows are
                // built.
                if (_maxMsgObj != null)
                {
                    UnityEngine.Object.Destroy(_maxMsgObj);
                    _maxMsgObj = null;
                }

                // Rows are rebuilt from nextInfo first, because RefreshRequirementValues only
                // updates existing rows by index; it also sets the button state.
                BuildRequirementRows(nextInfo);
                RefreshRequirementValues();
            }
        }

        /// <summary>
        /// Selected tabs get a gold fill, a brighter and thicker outline and a dark label, and the
        /// level tag's color changes with it so it stays readable. Example: Capacity at level 3,
        /// not selected, reads "CAPACITY &lt;color=#fbbf24&gt;Lv.3&lt;/color&gt;". At MaxLevel or
        /// above the tag reads "★ MAX".
        /// </summary>
        private void UpdateTabStyle(BranchTabUI tab, UpgradeBranch branch, int level)
        {
            bool selected = (_selectedBranch == branch);
            tab.Bg.color = selected ? TabSelected : TabNormal;
            tab.Outline.effectColor = selected ? GoldBright : GoldDim;
            tab.Outline.effectDistance = selected ? new Vector2(2f, -2f) : new Vector2(1f, -1f);
            tab.Label.color = selected ? DarkText : Parchment;

            string lvStr = level >= StoneGeneratorTiers.MaxLevel ? "★ MAX" : string.Format("Lv.{0}", level);
            tab.Label.text = tab.BranchName + " <color=" + (selected ? "#581c0c" : "#fbbf24") + ">" + lvStr + "</color>";
        }

        /// <summary>
        /// Destroys each row's object and empties the list, skipping roots already destroyed. Unity
        /// applies Destroy at the end of the frame, while the list is cleared at once.
        /// </summary>
        private void ClearRequirementRows()
        {
            for (int i = 0; i < _reqRows.Count; i++)
            {
                if (_reqRows[i].Root != null)
                    UnityEngine.Object.Destroy(_reqRows[i].Root);
            }
            _reqRows.Clear();
        }

        /// <summary>
        /// Always clears first so rows never pile up; with no info or no requirements the section
        /// stays empty.
        /// </summary>
        private void BuildRequirementRows(BranchTierInfo nextInfo)
        {
            ClearRequirementRows();
            if (nextInfo == null || nextInfo.Requirements == null) return;

            foreach (TierRequirement req in nextInfo.Requirements)
            {
                _reqRows.Add(CreateRequirementRow(_reqContainer.transform, req));
            }
        }

        /// <summary>
        /// Builds one 44-high row: a 4-wide accent strip, a 34-wide icon frame at 10, name and
        /// source text from 52 to 110 short of the right edge, a thin progress bar beneath them,
        /// and a 100-wide status column on the right. The starting texts assume nothing is owned
        /// until RefreshRequirementValues runs.
        /// </summary>
        private RequirementRowUI CreateRequirementRow(Transform parent, TierRequirement req)
        {
            GameObject rowGo = CreateUIObject("Req_" + req.ItemPrefabName, parent);
            LayoutElement le = rowGo.AddComponent<LayoutElement>();
            // Min and preferred height are both 44 with no flexible height, so the layout group
            // gives each row exactly 44 units.
            le.minHeight = 44f;
            le.preferredHeight = 44f;
            le.flexibleHeight = 0f;

            Image rowBg = rowGo.AddComponent<Image>();
            rowBg.color = new Color(0.13f, 0.09f, 0.05f, 0.88f);

            Outline rowOutline = rowGo.AddComponent<Outline>();
            rowOutline.effectColor = new Color(0.48f, 0.38f, 0.20f, 0.7f);
            rowOutline.effectDistance = new Vector2(1f, -1f);

            GameObject accentGo = CreateUIObject("Accent", rowGo.transform);
            RectTransform accentRect = (RectTransform)accentGo.transform;
            accentRect.anchorMin = new Vector2(0f, 0f);
            accentRect.anchorMax = new Vector2(0f, 1f);
            accentRect.pivot = new Vector2(0f, 0.5f);
            accentRect.sizeDelta = new Vector2(4f, 0f);
            accentRect.anchoredPosition = Vector2.zero;
            Image accentImg = accentGo.AddComponent<Image>();
            accentImg.sprite = WhiteSprite;
            accentImg.color = GoldDim;
            accentImg.raycastTarget = false;

            GameObject iconFrameGo = CreateUIObject("IconFrame", rowGo.transform);
            RectTransform iconFrameRect = (RectTransform)iconFrameGo.transform;
            iconFrameRect.anchorMin = new Vector2(0f, 0.5f);
            iconFrameRect.anchorMax = new Vector2(0f, 0.5f);
            iconFrameRect.pivot = new Vector2(0f, 0.5f);
            iconFrameRect.sizeDelta = new Vector2(34f, 34f);
            iconFrameRect.anchoredPosition = new Vector2(10f, 0f);
            Image iconFrameImg = iconFrameGo.AddComponent<Image>();
            iconFrameImg.sprite = WhiteSprite;
            iconFrameImg.color = new Color(0.06f, 0.05f, 0.03f, 0.98f);
            Outline iconFrameOutline = iconFrameGo.AddComponent<Outline>();
            iconFrameOutline.effectColor = GoldDim;
            iconFrameOutline.effectDistance = new Vector2(1f, -1f);

            GameObject iconGo = CreateUIObject("Icon", iconFrameRect);
            RectTransform iconRect = (RectTransform)iconGo.transform;
            // The 3-unit inset leaves a 28 by 28 icon inside the 34-wide frame; a missing icon
            // shows as a muted square.
            Stretch(iconRect, 3f, 3f, 3f, 3f);
            Image iconImg = iconGo.AddComponent<Image>();
            Sprite itemIcon = GetItemIcon(req.ItemPrefabName);
            if (itemIcon != null)
            {
                iconImg.sprite = itemIcon;
                iconImg.preserveAspect = true;
                iconImg.color = Color.white;
            }
            else
            {
                iconImg.sprite = WhiteSprite;
                iconImg.color = new Color(0.35f, 0.3f, 0.22f, 0.9f);
            }
            iconImg.raycastTarget = false;

            TMP_Text nameText = CreateText(rowGo.transform, "Name", GetBodyFont(), 14f, Parchment, TextAlignmentOptions.MidlineLeft);
            RectTransform nameRect = (RectTransform)nameText.transform;
            nameRect.anchorMin = new Vector2(0f, 1f);
            nameRect.anchorMax = new Vector2(1f, 1f);
            nameRect.pivot = new Vector2(0f, 1f);
            nameRect.offsetMin = new Vector2(52f, -20f);
            nameRect.offsetMax = new Vector2(-110f, -2f);
            nameText.text = "<b>" + req.DisplayName + "</b>";

            TMP_Text sourceText = CreateText(rowGo.transform, "Source", GetBodyFont(), 11f, DrawerBlue, TextAlignmentOptions.MidlineLeft);
            RectTransform srcRect = (RectTransform)sourceText.transform;
            srcRect.anchorMin = new Vector2(0f, 0f);
            srcRect.anchorMax = new Vector2(1f, 0f);
            srcRect.pivot = new Vector2(0f, 0f);
            srcRect.offsetMin = new Vector2(52f, 8f);
            srcRect.offsetMax = new Vector2(-110f, 22f);
            // Starts empty; RefreshRequirementValues fills in where the items are.
            sourceText.text = "";

            GameObject progressBgGo = CreateUIObject("ProgressBg", rowGo.transform);
            RectTransform progBgRect = (RectTransform)progressBgGo.transform;
            progBgRect.anchorMin = new Vector2(0f, 0f);
            progBgRect.anchorMax = new Vector2(1f, 0f);
            progBgRect.pivot = new Vector2(0.5f, 0f);
            progBgRect.offsetMin = new Vector2(52f, 3f);
            progBgRect.offsetMax = new Vector2(-110f, 7f);
            Image progBgImg = progressBgGo.AddComponent<Image>();
            progBgImg.sprite = WhiteSprite;
            progBgImg.color = new Color(0.24f, 0.17f, 0.09f, 0.9f);
            progBgImg.raycastTarget = false;

            // The fill starts with its anchorMax x at 0, so it has no width;
            // RefreshRequirementValues widens it by setting that anchor to the owned fraction.
            GameObject fillGo = CreateUIObject("Fill", progBgRect);
            RectTransform fillRect = (RectTransform)fillGo.transform;
            fillRect.anchorMin = Vector2.zero;
            fillRect.anchorMax = new Vector2(0f, 1f);
            fillRect.offsetMin = Vector2.zero;
            fillRect.offsetMax = Vector2.zero;
            Image fillImg = fillGo.AddComponent<Image>();
            fillImg.sprite = WhiteSprite;
            fillImg.color = Gold;
            fillImg.raycastTarget = false;

            TMP_Text statusVal = CreateText(rowGo.transform, "StatusValue", GetBodyFont(), 14f, Green, TextAlignmentOptions.MidlineRight);
            RectTransform valRect = (RectTransform)statusVal.transform;
            valRect.anchorMin = new Vector2(1f, 1f);
            valRect.anchorMax = new Vector2(1f, 1f);
            valRect.pivot = new Vector2(1f, 1f);
            valRect.sizeDelta = new Vector2(100, 18);
            valRect.anchoredPosition = new Vector2(-10, -4);
            // These placeholders assume zero owned; the RefreshRequirementValues call that follows
            // BuildRequirementRows replaces them.
            statusVal.text = string.Format("0 / {0}", req.Amount);
            statusVal.fontStyle = FontStyles.Bold;

            TMP_Text statusTag = CreateText(rowGo.transform, "StatusTag", GetBodyFont(), 10.5f, Red, TextAlignmentOptions.MidlineRight);
            RectTransform tagRect = (RectTransform)statusTag.transform;
            tagRect.anchorMin = new Vector2(1f, 0f);
            tagRect.anchorMax = new Vector2(1f, 0f);
            tagRect.pivot = new Vector2(1f, 0f);
            tagRect.sizeDelta = new Vector2(100, 16);
            tagRect.anchoredPosition = new Vector2(-10, 4);
            statusTag.text = string.Format("NEED {0}", req.Amount);
            statusTag.fontStyle = FontStyles.Bold;

            return new RequirementRowUI
            {
                Root = rowGo,
                Bg = rowBg,
                Outline = rowOutline,
                Accent = accentImg,
                ProgressFill = fillImg,
                ProgressFillRect = fillRect,
                StatusValue = statusVal,
                StatusTag = statusTag,
                SourceText = sourceText
            };
        }

        /// <summary>
        /// Re-counts each requirement for the selected branch's next level, restyles its row, then
        /// sets the button. It expects rows built from the same tier by BuildRequirementRows and
        /// does nothing at max level.
        /// </summary>
        private void RefreshRequirementValues()
        {
            if (_currentGenerator == null || Player.m_localPlayer == null)
                return;

            int currentLevel = _currentGenerator.GetBranchLevel(_selectedBranch);
            if (currentLevel >= StoneGeneratorTiers.MaxLevel)
                return;

            int nextLevel = currentLevel + 1;
            BranchTierInfo nextInfo = StoneGeneratorTiers.GetBranchInfo(_selectedBranch, nextLevel);
            if (nextInfo == null || nextInfo.Requirements == null)
                return;

            Player player = Player.m_localPlayer;
            // Stays true only if every row checked has enough.
            bool canAfford = true;

            for (int i = 0; i < nextInfo.Requirements.Count; i++)
            {
                // When there are fewer rows than requirements the loop stops here, so requirements
                // without a row do not change canAfford.
                if (i >= _reqRows.Count) break;

                TierRequirement req = nextInfo.Requirements[i];
                RequirementRowUI rui = _reqRows[i];

                // Counts the item through StoneGeneratorTiers; the out values feed the source line
                // below.
                int totalAvailable = StoneGeneratorTiers.CountTotalAvailableItems(player, req.ItemPrefabName, out int playerInv, out int drawers, out int vault);

                bool hasEnough = totalAvailable >= req.Amount;
                if (!hasEnough) canAfford = false;

                // The fraction, clamped to 0..1, sets the bar width. Example: 7 of 10 gives a 0.7
                // bar with red styling, "7 / 10" and "NEED 3"; 12 of 10 gives a full green bar and
                // "READY".
                float frac = Mathf.Clamp01((float)totalAvailable / req.Amount);
                rui.ProgressFillRect.anchorMax = new Vector2(frac, 1f);

                if (hasEnough)
                {
                    rui.StatusValue.color = Green;
                    rui.StatusValue.text = string.Format("{0} / {1}", totalAvailable, req.Amount);
                    rui.StatusTag.color = Green;
                    rui.StatusTag.text = "READY";
                    rui.ProgressFill.color = Green;
                    rui.Accent.color = Green;
                    rui.Outline.effectColor = new Color(0.35f, 0.65f, 0.30f, 0.6f);
                }
                else
                {
                    rui.StatusValue.color = Red;
                    rui.StatusValue.text = string.Format("{0} / {1}", totalAvailable, req.Amount);
                    rui.StatusTag.color = Red;
                    rui.StatusTag.text = string.Format("NEED {0}", req.Amount - totalAvailable);
                    rui.ProgressFill.color = Red;
                    rui.Accent.color = Red;
                    rui.Outline.effectColor = new Color(0.55f, 0.28f, 0.20f, 0.6f);
                }

                // Only one source is shown, in the order vault, then drawers, then inventory.
                // Example: 0 in the vault, 4 in drawers and 3 carried shows "4 IN DRAWERS".
                if (vault > 0)
                {
                    rui.SourceText.text = string.Format("{0} IN TROPHY VAULT", vault);
                    rui.SourceText.color = VaultGold;
                }
                else if (drawers > 0)
                {
                    rui.SourceText.text = string.Format("{0} IN DRAWERS", drawers);
                    rui.SourceText.color = DrawerBlue;
                }
                else
                {
                    rui.SourceText.text = string.Format("{0} IN INVENTORY", playerInv);
                    rui.SourceText.color = TextMuted;
                }
            }

            UpdateButtonState(canAfford, nextLevel);
        }

        /// <summary>
        /// Enables the button only when every checked requirement is met. Otherwise it disables the
        /// button, which also lets the disabled tint from ConfigureButtonColors darken the dark
        /// sprite further.
        /// </summary>
        private void UpdateButtonState(bool canAfford, int nextLevel)
        {
            if (canAfford)
            {
                _upgradeButton.interactable = true;
                _upgradeButtonBg.sprite = GradientGoldSprite;
                _upgradeButtonBg.color = Color.white;
                _upgradeButtonText.color = DarkText;
                // Example: Speed with next level 4 reads "UPGRADE SPEED (LVL 4)".
                _upgradeButtonText.text = string.Format("UPGRADE {0} (LVL {1})", _selectedBranch.ToString().ToUpper(), nextLevel);
                _upgradeButtonSubText.text = "All offerings ready — click to upgrade instantly";
                _upgradeButtonSubText.color = new Color(0.2f, 0.12f, 0.05f, 0.88f);
            }
            else
            {
                _upgradeButton.interactable = false;
                _upgradeButtonBg.sprite = GradientDarkSprite;
                _upgradeButtonBg.color = new Color(0.50f, 0.40f, 0.30f, 0.85f);
                _upgradeButtonText.color = Parchment;
                _upgradeButtonText.text = "INSUFFICIENT OFFERINGS";
                _upgradeButtonSubText.text = "Collect items from inventory, Arcade Drawers, or Trophy Vault";
                _upgradeButtonSubText.color = TextMuted;
            }
        }

        /// <summary>
        /// Disables the button and shows the max-level texts. RefreshRequirementValues returns
        /// early at max, so nothing re-enables the button while a maxed branch is selected.
        /// </summary>
        private void SetButtonMaxed()
        {
            _upgradeButton.interactable = false;
            _upgradeButtonBg.sprite = GradientDarkSprite;
            _upgradeButtonBg.color = new Color(0.35f, 0.28f, 0.18f, 0.7f);
            _upgradeButtonText.color = GoldBright;
            _upgradeButtonText.text = "MAX LEVEL REACHED";
            _upgradeButtonSubText.text = "Apex leyline harmonic achieved for this branch";
            _upgradeButtonSubText.color = Parchment;
        }

        /// <summary>
        /// Adds the message under the rows container once; RefreshUI clears the rows just before
        /// this, so the message sits there alone.
        /// </summary>
        private void CreateMaxMessage()
        {
            if (_maxMsgObj != null) return;
            _maxMsgObj = CreateUIObject("MaxMessage", _reqContainer.transform);
            RectTransform msgRect = (RectTransform)_maxMsgObj.transform;
            msgRect.anchorMin = new Vector2(0f, 0.5f);
            msgRect.anchorMax = new Vector2(1f, 0.5f);
            msgRect.pivot = new Vector2(0.5f, 0.5f);
            msgRect.sizeDelta = new Vector2(0, 90);

            TMP_Text txt = CreateText(msgRect, "Text", GetBodyFont(), 14f, Parchment, TextAlignmentOptions.Center);
            txt.text = "<b>★ ULTIMATE LEVEL ATTAINED ★</b>\n\nThis branch is operating at absolute peak capacity.\nSelect another branch tab above to continue upgrading!";
        }

        /// <summary>
        /// Re-checks the level and the requirements at click time because counts can change between
        /// refreshes. Items are consumed before the upgrade is requested. If consumption fails, the
        /// player gets a centre message, the counts are refreshed and no upgrade is requested;
        /// after a request the panel is rebuilt.
        /// </summary>
        private void OnUpgradeClicked()
        {
            if (_currentGenerator == null || Player.m_localPlayer == null)
                return;

            int currentLevel = _currentGenerator.GetBranchLevel(_selectedBranch);
            if (currentLevel >= StoneGeneratorTiers.MaxLevel)
                return;

            int nextLevel = currentLevel + 1;
            BranchTierInfo nextInfo = StoneGeneratorTiers.GetBranchInfo(_selectedBranch, nextLevel);

            bool consumed = StoneGeneratorTiers.ConsumeRequirements(Player.m_localPlayer, nextInfo);
            if (!consumed)
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Missing required offerings!");
                RefreshRequirementValues();
                return;
            }

            _currentGenerator.RequestUpgradeBranch(_selectedBranch, nextLevel);
            RefreshUI();
        }

        /// <summary>
        /// Every widget is a new GameObject with a RectTransform; SetParent with false keeps its
        /// local position, rotation and scale rather than its world values.
        /// </summary>
        private static GameObject CreateUIObject(string name, Transform parent)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// Text never takes raycasts, so labels over buttons do not block clicks; a null font
        /// leaves TextMeshPro's default in place.
        /// </summary>
        private static TMP_Text CreateText(Transform parent, string name, TMP_FontAsset font, float size, Color color, TextAlignmentOptions align)
        {
            GameObject go = CreateUIObject(name, parent);
            TMP_Text txt = go.AddComponent<TextMeshProUGUI>();
            if (font != null) txt.font = font;
            txt.fontSize = size;
            txt.color = color;
            txt.alignment = align;
            txt.raycastTarget = false;
            return txt;
        }

        /// <summary>
        /// Fills the parent with the given insets: left and bottom go to offsetMin, while right and
        /// top are negated into offsetMax.
        /// </summary>
        private static void Stretch(RectTransform rect, float left, float top, float right, float bottom)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = new Vector2(left, bottom);
            rect.offsetMax = new Vector2(-right, -top);
        }

        /// <summary>
        /// Horizontal line whose top is fixed 24 units below the parent's top edge and whose bottom
        /// is height units lower. Left and right are insets, and alpha scales the tint's own alpha.
        /// </summary>
        private static void CreateLine(Transform parent, string name, float height, float alpha, Color tint, float left, float right)
        {
            GameObject go = CreateUIObject(name, parent);
            RectTransform rect = (RectTransform)go.transform;
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(0.5f, 1f);
            rect.offsetMin = new Vector2(left, -height - 24f);
            rect.offsetMax = new Vector2(-right, -24f);
            Image image = go.AddComponent<Image>();
            image.sprite = WhiteSprite;
            image.color = new Color(tint.r, tint.g, tint.b, tint.a * alpha);
            image.raycastTarget = false;
        }

        /// <summary>
        /// Places one 11-unit square at each panel corner, centred 10 units in from both edges,
        /// with signs chosen so each offset points inward from its anchor.
        /// </summary>
        private static void CreateCornerOrnaments(RectTransform parent)
        {
            float size = 11f;
            float inset = 10f;
            CreateDiamond(parent, "TL", new Vector2(inset, -inset), size, new Vector2(0f, 1f));
            CreateDiamond(parent, "TR", new Vector2(-inset, -inset), size, new Vector2(1f, 1f));
            CreateDiamond(parent, "BL", new Vector2(inset, inset), size, new Vector2(0f, 0f));
            CreateDiamond(parent, "BR", new Vector2(-inset, inset), size, new Vector2(1f, 0f));
        }

        private static void CreateDiamond(RectTransform parent, string name, Vector2 position, float size, Vector2 anchor)
        {
            GameObject go = CreateUIObject("RunicOrnament_" + name, parent);
            RectTransform rect = (RectTransform)go.transform;
            rect.anchorMin = anchor;
            rect.anchorMax = anchor;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(size, size);
            rect.anchoredPosition = position;
            // The 45 degree turn makes the square a diamond.
            rect.localRotation = Quaternion.Euler(0f, 0f, 45f);
            Image image = go.AddComponent<Image>();
            image.sprite = WhiteSprite;
            image.color = GoldDim;
            image.raycastTarget = false;
        }

        /// <summary>
        /// Builds a 2 by 2 white texture once and caches it in a static field; images tint it
        /// through their color, so one sprite serves every flat fill.
        /// </summary>
        private static Sprite WhiteSprite
        {
            get {
                if (_whiteSprite == null) {
                    Texture2D texture = new Texture2D(2, 2);
                    Color[] pixels = { Color.white, Color.white, Color.white, Color.white };
                    texture.SetPixels(pixels);
                    texture.Apply();
                    _whiteSprite = Sprite.Create(texture, new Rect(0f, 0f, 2f, 2f), new Vector2(0.5f, 0.5f));
                }
                return _whiteSprite;
            }
        }

        private static Sprite _whiteSprite;
        private static Sprite _gradientGoldSprite;
        private static Sprite _gradientDarkSprite;

        private static Sprite GradientGoldSprite
        {
            get {
                if (_gradientGoldSprite == null) {
                    _gradientGoldSprite = CreateVerticalGradient(
                        new Color(0.88f, 0.72f, 0.35f, 1f),
                        new Color(0.56f, 0.40f, 0.18f, 1f),
                        32
                    );
                }
                return _gradientGoldSprite;
            }
        }

        private static Sprite GradientDarkSprite
        {
            get {
                if (_gradientDarkSprite == null) {
                    _gradientDarkSprite = CreateVerticalGradient(
                        new Color(0.22f, 0.16f, 0.1f, 0.95f),
                        new Color(0.12f, 0.08f, 0.04f, 0.95f),
                        32
                    );
                }
                return _gradientDarkSprite;
            }
        }

        /// <summary>
        /// Texture rows start at the bottom, so row 0 gets the bottom color and row height-1 the
        /// top color. Example with height 32: row 16 uses t = 16 / 31, about 0.52. Clamp wrapping
        /// keeps edge rows from blending with the opposite end. The two gradient properties cache
        /// the result.
        /// </summary>
        private static Sprite CreateVerticalGradient(Color top, Color bottom, int height)
        {
            Texture2D texture = new Texture2D(1, height, TextureFormat.RGBA32, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            for (int y = 0; y < height; y++) {
                float t = y / (height - 1f);
                texture.SetPixel(0, y, Color.Lerp(bottom, top, t));
            }
            texture.Apply();
            return Sprite.Create(texture, new Rect(0f, 0f, 1f, height), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// Searches all loaded sprites for the preferred names in order, so an earlier name wins
        /// over a later one whatever the sprite order. Matches are case-insensitive substrings, and
        /// names containing "_mask" are skipped. Returns null when nothing matches, and BuildUI
        /// then uses a flat fill.
        /// </summary>
        private static Sprite GetNativePanelSprite()
        {
            Sprite[] allSprites = Resources.FindObjectsOfTypeAll<Sprite>();
            if (allSprites != null)
            {
                string[] preferred = new string[]
                {
                    "woodpanel_container",
                    "woodpanel_crafting",
                    "woodpanel_playerinventory",
                    "woodpanel_large"
                };

                foreach (string pref in preferred)
                {
                    for (int i = 0; i < allSprites.Length; i++)
                    {
                        Sprite s = allSprites[i];
                        if (s == null || string.IsNullOrEmpty(s.name))
                            continue;

                        if (s.name.IndexOf(pref, StringComparison.OrdinalIgnoreCase) >= 0 &&
                            s.name.IndexOf("_mask", StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            return s;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks the prefab up in the item database and reads the icon from its ItemDrop data; any
        /// missing link, including a missing database, yields null for the caller to handle.
        /// </summary>
        private static Sprite GetItemIcon(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName)) return null;
            GameObject prefab = ObjectDB.instance?.GetItemPrefab(prefabName);
            ItemDrop item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            return item != null && item.m_itemData != null ? item.m_itemData.GetIcon() : null;
        }

        /// <summary>
        /// ColorBlock is a struct, so it is copied, changed and assigned back. The disabled tint is
        /// the same grey at 0.6 alpha for every button.
        /// </summary>
        private static void ConfigureButtonColors(Button button, Color normal, Color highlighted, Color pressed)
        {
            ColorBlock colors = button.colors;
            colors.normalColor = normal;
            colors.highlightedColor = highlighted;
            colors.pressedColor = pressed;
            colors.disabledColor = new Color(0.5f, 0.5f, 0.5f, 0.6f);
            colors.colorMultiplier = 1f;
            button.colors = colors;
        }

        /// <summary>
        /// Makes two passes over the loaded fonts: first for a name containing both "Norse" and
        /// "Bold", then for any "Norse". With no match it falls back to the body font.
        /// </summary>
        private static TMP_FontAsset GetNorseFont()
        {
            TMP_FontAsset[] allFonts = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
            if (allFonts != null) {
                foreach (TMP_FontAsset f in allFonts) {
                    if (f != null && f.name.IndexOf("Norse", StringComparison.OrdinalIgnoreCase) >= 0 && f.name.IndexOf("Bold", StringComparison.OrdinalIgnoreCase) >= 0) {
                        return f;
                    }
                }
                foreach (TMP_FontAsset f in allFonts) {
                    if (f != null && f.name.IndexOf("Norse", StringComparison.OrdinalIgnoreCase) >= 0) {
                        return f;
                    }
                }
            }
            return GetBodyFont();
        }

        /// <summary>
        /// Prefers the font of the inventory's container name text so the panel matches it, then
        /// any loaded font whose name contains "Averia", and finally the built-in Arial resource.
        /// </summary>
        private static TMP_FontAsset GetBodyFont()
        {
            if (InventoryGui.instance != null && InventoryGui.instance.m_containerName != null && InventoryGui.instance.m_containerName.font != null)
            {
                return InventoryGui.instance.m_containerName.font;
            }
            TMP_FontAsset[] allFonts = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
            if (allFonts != null) {
                foreach (TMP_FontAsset f in allFonts) {
                    if (f != null && f.name.IndexOf("Averia", StringComparison.OrdinalIgnoreCase) >= 0) {
                        return f;
                    }
                }
            }
            return Resources.GetBuiltinResource<TMP_FontAsset>("Arial.ttf");
        }
    }
}
