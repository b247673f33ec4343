/*
 * Builds a uGUI interface in code rather than from prefabs: callers create a Canvas, hang a Panel
 * from it, nest Columns and Rows, and fill them with the control builders, after which the layout
 * groups place and size everything. Most builders go through Element to make a parented
 * RectTransform, through Sliced to dress it with a nine-sliced sprite, and through LayoutOf to pin
 * or free its size. The sprite sets are made once per factory and shared by the controls it
 * builds, and clickable controls change their look by swapping sprites, not by tinting.
 */
using PeakSentinel.Compat;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeakSentinel.Ui
{
    // Builds every control the window needs: canvases, panels, layout groups, labels,
    // buttons, toggles, inputs, sliders and scroll lists.
    public sealed class UiFactory
    {
        // Design resolution; the canvas scaler resizes the whole window to the display.
        private const float ReferenceWidth = 1920f;
        private const float ReferenceHeight = 1080f;
        /// <summary>
        /// Fixed height shared by buttons and input fields, so both line up at one height in a row.
        /// </summary>
        private const float ButtonHeight = 38f;
        private const float HeaderSize = 24f;
        /// <summary>
        /// Side of the toggle box and the height of a slider, so toggles and sliders stack at the
        /// same height.
        /// </summary>
        private const float BoxSize = 28f;
        /// <summary>
        /// Check mark side; with the mark holder's default centred anchors it sits 6 units in from
        /// each edge of the 28-unit box.
        /// </summary>
        private const float MarkSize = 16f;
        /// <summary>
        /// Scrollbar width, also reserved in the scroll viewport's right gutter.
        /// </summary>
        private const float BarWidth = 14f;
        /// <summary>
        /// Gap between the scroll card's edges and both its viewport and its bar.
        /// </summary>
        private const float ScrollInset = 8f;
        /// <summary>
        /// Content units moved per mouse-wheel step in a scroll list.
        /// </summary>
        private const float ScrollSensitivity = 40f;
        /// <summary>
        /// Floor on a scroll list's height, so a short window cannot squeeze the list to nothing.
        /// </summary>
        private const float MinScrollHeight = 80f;
        /// <summary>
        /// Left and right padding of an input field's text area.
        /// </summary>
        private const float SearchInset = 12f;
        /// <summary>
        /// Cut from the top and bottom of a slider's track and fill: on the 28-unit holder this
        /// leaves a 14-unit strip in the middle.
        /// </summary>
        private const float TrackInset = 7f;
        private const float KnobWidth = 18f;
        private const float DividerHeight = 2f;
        /// <summary>
        /// Each sprite set is built once per factory, and every control that uses it gets the same
        /// sprite objects.
        /// </summary>
        private readonly CardSprites _sprites = new CardSprites();
        private readonly FaceSprites _faces = new FaceSprites();
        private readonly ShieldSprite _shield = new ShieldSprite();
        private readonly DotSprite _dot = new DotSprite();
        private readonly CloverSprite _clover = new CloverSprite();
        private readonly PlatformSprites _platforms = new PlatformSprites();

        public UiFactory(TMP_FontAsset font)
        {
            // Kept for every label and input field the factory builds.
            Font = font;
        }

        public TMP_FontAsset Font { get; }

        public CardSprites Sprites
        {
            get { return _sprites; }
        }

        public FaceSprites Faces
        {
            get { return _faces; }
        }

        public Sprite Shield
        {
            get { return _shield.Sprite; }
        }

        public Sprite Dot
        {
            get { return _dot.Sprite; }
        }

        public Sprite Clover
        {
            get { return _clover.Sprite; }
        }

        public PlatformSprites Platforms
        {
            get { return _platforms; }
        }

        public GameObject Canvas(string name, int sortingOrder)
        {
            // The raycaster is what lets the buttons, toggles and sliders on this canvas receive
            // clicks.
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            Canvas canvas = go.GetComponent<Canvas>();
            // Overlay mode draws over the scene with no camera; a higher sortingOrder draws above
            // other overlay canvases.
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = sortingOrder;

            CanvasScaler scaler = go.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(ReferenceWidth, ReferenceHeight);
            // Blends width and height scaling on a log scale: a 3840x1080 display gives a width
            // factor of 2 and a height factor of 1, so the scale becomes 2^(0.5*1 + 0.5*0), about
            // 1.41.
            scaler.matchWidthOrHeight = 0.5f;
            return go;
        }

        // A window hung from the top centre of its parent, `topMargin` below the edge.
        public RectTransform Panel(Transform parent, Vector2 size, float topMargin)
        {
            RectTransform rect = Element("Panel", parent);
            // Anchor and pivot both sit at the top centre, so the negative y offset moves the
            // panel down: a topMargin of 40 puts its top edge 40 reference units below the canvas
            // top, and its size spreads downward and equally to both sides.
            rect.anchorMin = new Vector2(0.5f, 1f);
            rect.anchorMax = new Vector2(0.5f, 1f);
            rect.pivot = new Vector2(0.5f, 1f);
            rect.sizeDelta = size;
            rect.anchoredPosition = new Vector2(0f, -topMargin);
            Sliced(rect.gameObject, _sprites.Panel);
            return rect;
        }

        public RectTransform Column(Transform parent, float spacing, RectOffset padding)
        {
            RectTransform rect = Element("Column", parent);
            VerticalLayoutGroup group = rect.gameObject.AddComponent<VerticalLayoutGroup>();
            group.spacing = spacing;
            group.padding = padding;
            // Together with childForceExpandWidth, every child is as wide as the column minus its
            // left and right padding.
            group.childControlWidth = true;
            // Each child sizes itself by its preferred height.
            group.childControlHeight = true;
            group.childForceExpandWidth = true;
            group.childForceExpandHeight = false;
            return rect;
        }

        public RectTransform Row(Transform parent, float spacing)
        {
            RectTransform rect = Element("Row", parent);
            // Children keep their preferred widths and sit vertically centred from the left; only
            // those given a flexible width through Flexible share any spare space.
            HorizontalLayoutGroup group = rect.gameObject.AddComponent<HorizontalLayoutGroup>();
            group.spacing = spacing;
            group.childAlignment = TextAnchor.MiddleLeft;
            group.childControlWidth = true;
            group.childControlHeight = true;
            group.childForceExpandWidth = false;
            group.childForceExpandHeight = false;
            return rect;
        }

        // Fills the whole rect of its parent.
        public void Stretch(RectTransform element)
        {
            element.anchorMin = Vector2.zero;
            element.anchorMax = Vector2.one;
            element.offsetMin = Vector2.zero;
            element.offsetMax = Vector2.zero;
        }

        public void Flexible(Component element, float width = 1f, float height = 0f)
        {
            // Flexible widths split spare space by ratio: two elements at 1 and 2 sharing 60 spare
            // units get 20 and 40. A height of 0 means the element never grows vertically.
            LayoutElement layout = LayoutOf(element);
            layout.flexibleWidth = width;
            layout.flexibleHeight = height;
        }

        public void Fixed(Component element, float width, float height = 0f)
        {
            LayoutElement layout = LayoutOf(element);
            // A width or height of 0 or less leaves that axis alone, so callers pass 0 to fix only
            // the height. Equal min and preferred values pin the size, and zeroing flexibleWidth
            // overrides an earlier Flexible call on the same element.
            if (width > 0f)
            {
                layout.minWidth = width;
                layout.preferredWidth = width;
                layout.flexibleWidth = 0f;
            }
            if (height > 0f)
            {
                layout.minHeight = height;
                layout.preferredHeight = height;
            }
        }

        public TextMeshProUGUI Label(Transform parent, string text, float size, Color color, bool rich = true)
        {
            TextMeshProUGUI label = Element("Label", parent).gameObject.AddComponent<TextMeshProUGUI>();
            label.font = Font;
            label.fontSize = size;
            label.color = color;
            label.fontStyle = FontStyles.Normal;
            // With rich on, tags in the text are parsed as markup; Header and the control captions
            // pass false so their text shows literally.
            label.richText = rich;
            // Text wraps at the rect's width, and extra lines spill past it instead of being cut
            // off.
            label.textWrappingMode = TextWrappingModes.Normal;
            label.overflowMode = TextOverflowModes.Overflow;
            // Labels ignore raycasts, so a click on a caption reaches the control underneath.
            label.raycastTarget = false;
            label.text = text;
            return label;
        }

        public TextMeshProUGUI Header(Transform parent, string text)
        {
            return Label(parent, text, HeaderSize, UiPalette.Text, false);
        }

        // A nine-sliced button whose face swaps sprites on hover and press.
        public (Button button, TextMeshProUGUI label) Button(Transform parent, string text, float width, float fontSize, UnityAction onClick)
        {
            RectTransform holder = Element("Button", parent);
            Image card = Sliced(holder.gameObject, _sprites.ButtonIdle);
            Button button = holder.gameObject.AddComponent<Button>();
            // Hover shows ButtonHover and a press shows ButtonSelected.
            SpriteSwap(button, card, _sprites.ButtonHover, _sprites.ButtonSelected);
            button.onClick.AddListener(onClick);

            // A width of 0 fixes only the height, and the Flexible call then lets the button share
            // the row's spare width; a width of 120 stays at 120.
            Fixed(holder, width, ButtonHeight);
            if (width <= 0f)
            {
                Flexible(holder, 1f, 0f);
            }

            TextMeshProUGUI label = Label(holder, text, fontSize, UiPalette.Text, false);
            label.alignment = TextAlignmentOptions.Center;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            // The button has no layout group, so the caption is stretched over the whole face and
            // kept to one line.
            Stretch(label.rectTransform);
            return (button, label);
        }

        // A list row that is itself a button. Children added inside are laid out in a
        // padded horizontal group rather than stretched over the card.
        public Button RowButton(Transform parent, UnityAction onClick)
        {
            RectTransform holder = Element("RowButton", parent);
            Image card = Sliced(holder.gameObject, _sprites.Card);
            Button button = holder.gameObject.AddComponent<Button>();
            // Hover and press both show CardHover.
            SpriteSwap(button, card, _sprites.CardHover, _sprites.CardHover);
            button.onClick.AddListener(onClick);
            HorizontalLayoutGroup group = holder.gameObject.AddComponent<HorizontalLayoutGroup>();
            // In a column that controls child heights, this padding makes the row as tall as its
            // tallest child plus 16 units.
            group.padding = new RectOffset(14, 10, 8, 8);
            group.spacing = 8f;
            group.childAlignment = TextAnchor.MiddleLeft;
            group.childControlWidth = true;
            group.childControlHeight = true;
            group.childForceExpandWidth = false;
            group.childForceExpandHeight = false;
            return button;
        }

        // A checkbox row: an inset square with a mark shown only when the setting is
        // on, and the setting's name beside it.
        public Toggle Toggle(Transform parent, string text, float fontSize, bool isOn, UnityAction<bool> onChange)
        {
            RectTransform holder = Row(parent, 10f);

            Image card = Sliced(Element("Box", holder).gameObject, _sprites.Box);
            Fixed(card, BoxSize, BoxSize);
            RectTransform markHolder = Element("Mark", card.transform);
            markHolder.sizeDelta = new Vector2(MarkSize, MarkSize);
            Image mark = Sliced(markHolder.gameObject, _sprites.Mark);
            mark.raycastTarget = false;

            TextMeshProUGUI label = Label(holder, text, fontSize, UiPalette.Text, true);
            // Clicking the label or the box hits the Toggle on the row holder; the label must turn
            // raycasts back on because Label turns them off.
            label.raycastTarget = true;
            Flexible(label, 1f, 0f);

            Toggle toggle = holder.gameObject.AddComponent<Toggle>();
            // The box is the target graphic, so hover and press swap the box's sprite, not the
            // whole row's.
            SpriteSwap(toggle, card, _sprites.CardHover, _sprites.CardHover);
            // Toggle fades the mark in or out to match isOn.
            toggle.graphic = mark;
            // isOn is set before the listener is added, so the starting value does not call
            // onChange.
            toggle.isOn = isOn;
            toggle.onValueChanged.AddListener(onChange);
            // Lets the whole row be faded as one.
            holder.gameObject.AddComponent<CanvasGroup>();
            return toggle;
        }

        public TMP_InputField Input(Transform parent, string placeholder, float fontSize, float width = 0f)
        {
            RectTransform holder = Element("Input", parent);
            // Built inactive so the field only initialises once all its parts are assigned.
            holder.gameObject.SetActive(false);
            Image card = Sliced(holder.gameObject, _sprites.Card);
            Fixed(holder, width, ButtonHeight);
            if (width <= 0f)
            {
                Flexible(holder, 1f, 0f);
            }

            RectTransform viewport = Element("TextArea", holder);
            Stretch(viewport);
            // Keeps the placeholder and the caret off the card's edges.
            viewport.offsetMin = new Vector2(SearchInset, 2f);
            viewport.offsetMax = new Vector2(-SearchInset, -2f);
            // A long query is clipped inside the field instead of painting over its
            // neighbours.
            viewport.gameObject.AddComponent<RectMask2D>();

            // The input field hides the placeholder once there is text; both labels fill the text
            // area on one line.
            TextMeshProUGUI placeholderLabel = SingleLine(Label(viewport, placeholder, fontSize, UiPalette.Notice, false));
            TextMeshProUGUI value = SingleLine(Label(viewport, string.Empty, fontSize, UiPalette.Text, false));

            TMP_InputField field = holder.gameObject.AddComponent<TMP_InputField>();
            field.textViewport = viewport;
            field.textComponent = value;
            field.placeholder = placeholderLabel;
            field.fontAsset = Font;
            field.targetGraphic = card;
            field.lineType = TMP_InputField.LineType.SingleLine;
            // Typed angle brackets stay literal instead of becoming markup.
            field.richText = false;
            field.caretColor = UiPalette.Ink;
            field.customCaretColor = true;
            field.selectionColor = UiPalette.BarBackground;
            field.navigation = new Navigation { mode = Navigation.Mode.None };
            holder.gameObject.SetActive(true);
            return field;
        }

        // A horizontal slider. Width is left to the layout group when `width` is 0,
        // so a slider next to other flexible controls still sizes itself to the row it
        // belongs to.
        public Slider Slider(Transform parent, float width, UnityAction<float> onChange)
        {
            RectTransform holder = Element("Slider", parent);
            // The holder is 28 units tall; width works as it does for Button.
            Fixed(holder, width, BoxSize);
            if (width <= 0f)
            {
                Flexible(holder, 1f, 0f);
            }

            RectTransform track = Element("Track", holder);
            Inset(track, TrackInset);
            Image background = Sliced(track.gameObject, _sprites.SliderTrack);
            background.raycastTarget = false;

            RectTransform fillArea = Element("FillArea", holder);
            Inset(fillArea, TrackInset);
            // The Slider moves the fill's right anchor to the normalised value: at 0.25 the fill
            // covers the left quarter of the fill area.
            RectTransform fillHolder = Element("Fill", fillArea);
            Stretch(fillHolder);
            Image fill = Sliced(fillHolder.gameObject, _sprites.SliderFill);
            fill.raycastTarget = false;

            RectTransform handleArea = Element("HandleArea", holder);
            Stretch(handleArea);
            // Inset by half the 18-unit knob on each side, so the knob's centre runs from 9 units
            // in at 0 to 9 units short of the right end at 1, its outer edges meeting the holder's
            // ends.
            handleArea.offsetMin = new Vector2(KnobWidth / 2f, 0f);
            handleArea.offsetMax = new Vector2(-(KnobWidth / 2f), 0f);

            RectTransform handle = Element("Handle", handleArea);
            // Full height and 18 units wide; the Slider sets the x anchors to the value so the
            // knob follows it.
            handle.anchorMin = Vector2.zero;
            handle.anchorMax = Vector2.up;
            handle.sizeDelta = new Vector2(KnobWidth, 0f);
            Image knob = Sliced(handle.gameObject, _sprites.Box);

            // The range stays at the component's defaults of 0 to 1 unless the caller changes it.
            Slider slider = holder.gameObject.AddComponent<Slider>();
            slider.fillRect = fillHolder;
            slider.handleRect = handle;
            slider.direction = UnityEngine.UI.Slider.Direction.LeftToRight;
            // The knob, not the track, swaps to CardHover on hover and press.
            SpriteSwap(slider, knob, _sprites.CardHover, _sprites.CardHover);
            // The listener is added last, so any later change the caller makes to the value calls
            // onChange.
            slider.onValueChanged.AddListener(onChange);
            return slider;
        }

        public void Divider(Transform parent)
        {
            RectTransform rule = Element("Divider", parent);
            // With no sprite, the image draws a solid Ink rectangle; width is passed as 0 and
            // comes from the parent group, which in a Column is the full width.
            Image line = rule.gameObject.AddComponent<Image>();
            line.color = UiPalette.Ink;
            line.raycastTarget = false;
            Fixed(rule, 0f, DividerHeight);
        }

        // Takes up the spare width of the group it sits in.
        public void Spacer(Transform parent)
        {
            Flexible(Element("Spacer", parent), 1f, 0f);
        }

        public Image Icon(Transform parent, Sprite sprite, float size)
        {
            RectTransform holder = Element("Icon", parent);
            Image image = holder.gameObject.AddComponent<Image>();
            image.sprite = sprite;
            // The sprite keeps its shape inside the size-by-size square: a 2:1 sprite at size 32
            // draws 32 by 16.
            image.preserveAspect = true;
            image.raycastTarget = false;
            Fixed(holder, size, size);
            return image;
        }

        // A scroll window over a growing list. The caller fills the returned content
        // object; the scroll rect adopts whatever height it ends up with.
        public (ScrollRect scroll, RectTransform content) Scroll(Transform parent, float spacing = 0f)
        {
            RectTransform holder = Element("Scroll", parent);
            Sliced(holder.gameObject, _sprites.Card);
            // Flexible on both axes takes spare height as well as width, but never drops below the
            // 80-unit floor.
            Flexible(holder, 1f, 1f);
            LayoutOf(holder).minHeight = MinScrollHeight;

            RectTransform viewport = Element("Viewport", holder);
            Stretch(viewport);
            // With the 8-unit inset, the right side gives up 8 + 14 + 8 = 30 units, and the bar
            // sits 8 to 22 units in from the card's right edge.
            viewport.offsetMin = new Vector2(ScrollInset, ScrollInset);
            // Keeps the bar's reserved gutter on the card's right side, apart from the rows.
            viewport.offsetMax = new Vector2(-(ScrollInset + BarWidth + 8f), -ScrollInset);
            // Clips rows scrolled outside the viewport.
            viewport.gameObject.AddComponent<RectMask2D>();

            RectTransform content = Column(viewport, spacing, new RectOffset(4, 4, 2, 2));
            // Anchored across the top with a top pivot, so its width matches the viewport and
            // extra height extends downward.
            content.anchorMin = new Vector2(0f, 1f);
            content.anchorMax = new Vector2(1f, 1f);
            content.pivot = new Vector2(0.5f, 1f);
            content.offsetMin = Vector2.zero;
            content.offsetMax = Vector2.zero;
            // Grows with the rows; the scroll rect's own bounds then limit how much of
            // it can show at once.
            content.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            ScrollRect scroll = holder.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = viewport;
            scroll.content = content;
            scroll.horizontal = false;
            scroll.vertical = true;
            // Clamped stops dragging past either end of the content.
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = ScrollSensitivity;
            // The bar hangs from the card, not the viewport, so the mask does not clip it;
            // Permanent keeps it shown even when all rows fit.
            scroll.verticalScrollbar = Scrollbar(holder);
            scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
            return (scroll, content);
        }

        // A vertical bar on the right edge, kept off the rows by the gutter its parent
        // reserves.
        private Scrollbar Scrollbar(RectTransform parent)
        {
            RectTransform holder = Element("Scrollbar", parent);
            holder.anchorMin = new Vector2(1f, 0f);
            holder.anchorMax = new Vector2(1f, 1f);
            holder.pivot = new Vector2(1f, 0.5f);
            // Anchored along the right edge: 14 units wide, 16 shorter than the card (8 off the
            // top and 8 off the bottom), and moved 8 in from the edge through the right-hand
            // pivot.
            holder.sizeDelta = new Vector2(BarWidth, -(2 * ScrollInset));
            holder.anchoredPosition = new Vector2(-ScrollInset, 0f);
            Image track = Sliced(holder.gameObject, _sprites.BarBackground);

            RectTransform slidingArea = Element("Area", holder);
            Stretch(slidingArea);
            RectTransform handleHolder = Element("Handle", slidingArea);
            Stretch(handleHolder);
            Image handle = Sliced(handleHolder.gameObject, _sprites.BarHandle);

            Scrollbar bar = holder.gameObject.AddComponent<Scrollbar>();
            // Bottom to top makes value 1 the top, matching the scroll rect's vertical position,
            // where 1 is the top of the content.
            bar.direction = UnityEngine.UI.Scrollbar.Direction.BottomToTop;
            // The handle starts stretched; the Scrollbar resizes it to the visible share of the
            // content.
            bar.handleRect = handleHolder;
            bar.targetGraphic = handle;
            bar.navigation = new Navigation { mode = Navigation.Mode.None };
            return bar;
        }

        // Stretches a child over its parent, inset at the top and bottom.
        private void Inset(RectTransform element, float vertical)
        {
            Stretch(element);
            element.offsetMin = new Vector2(0f, vertical);
            element.offsetMax = new Vector2(0f, -vertical);
        }

        // A label that fills its viewport and stays on one line instead of wrapping.
        private TextMeshProUGUI SingleLine(TextMeshProUGUI label)
        {
            Stretch(label.rectTransform);
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.alignment = TextAlignmentOptions.MidlineLeft;
            return label;
        }

        private LayoutElement LayoutOf(Component element)
        {
            LayoutElement layout;
            // Reuses an existing LayoutElement, so Fixed and Flexible calls on one element edit
            // the same settings.
            if (!element.TryGetComponent(out layout))
            {
                return element.gameObject.AddComponent<LayoutElement>();
            }
            return layout;
        }

        private RectTransform Element(string name, Transform parent)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            // Passing false keeps local position, rotation and scale rather than world ones, so
            // the parent's transform does not shift the new element.
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        private Image Sliced(GameObject target, Sprite sprite)
        {
            Image image = target.AddComponent<Image>();
            image.sprite = sprite;
            // Sliced drawing stretches the sprite's centre and keeps its borders at native size.
            image.type = Image.Type.Sliced;
            return image;
        }

        // Swaps the image's sprite on hover and press; keyboard navigation is off.
        private void SpriteSwap(Selectable selectable, Image image, Sprite hover, Sprite pressed)
        {
            selectable.targetGraphic = image;
            selectable.transition = Selectable.Transition.SpriteSwap;
            // Selected and disabled reuse the idle sprite, so a control that keeps focus after a
            // click returns to its resting look.
            selectable.spriteState = new SpriteState
            {
                highlightedSprite = hover,
                pressedSprite = pressed,
                selectedSprite = image.sprite,
                disabledSprite = image.sprite
            };
            selectable.navigation = new Navigation { mode = Navigation.Mode.None };
        }
    }
}
