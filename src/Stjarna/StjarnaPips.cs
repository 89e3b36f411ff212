/*
 * Owns one child Image per slot or recipe row and shows a cached star sprite on it. Apply lays the
 * row along the top of a slot, and pushes it right when a keybind number needs room.
 * ApplyOverLabel sizes the row onto a recipe row's quality label. Both go through Begin, which
 * swaps the sprite only when the counts or tone change, and each redoes its layout only when its
 * measurements differ from the cached ones. Clear hides the image, Forget also drops every cached
 * value, and Restore also brings back the game's own number.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BRATAVIK.Stjarna
{
    /// <summary>
    /// A row of quality stars, drawn as a child image of a slot or a recipe row.
    /// </summary>
    public class StjarnaPips : MonoBehaviour
    {
        private Image _image;
        private bool _maxed;
        private bool _overLabel;
        private TMP_Text _binding;
        private bool _bindingLookedUp;

        /// <summary>
        /// The -1 and NaN starting values match no real input, so the first Begin sees a changed
        /// row and the first layout check fails. Mathf.Approximately is false whenever NaN is
        /// involved.
        /// </summary>
        private int _filled = -1;
        private int _total = -1;
        private float _basis = -1f;
        private float _scale = -1f;
        private float _offset = float.NaN;
        private float _leftClear = float.NaN;

        /// <summary>
        /// True when the slot shows a keybind number in its corner.
        /// </summary>
        public bool HasVisibleBinding()
        {
            // The lookup runs once, so a slot without a "binding" child stays without one for the
            // life of this component.
            if (!_bindingLookedUp)
            {
                _bindingLookedUp = true;
                Transform binding = transform.Find("binding");
                if (binding != null) _binding = binding.GetComponent<TMP_Text>();
            }

            return _binding != null
                && _binding.enabled
                && _binding.gameObject.activeSelf
                && !string.IsNullOrEmpty(_binding.text);
        }

        public bool Apply(int filled, int total, bool maxed, float slotWidth, float leftClear = 0f)
        {
            // False leaves the image hidden, and GridPostfix then keeps the game's quality text
            // showing.
            if (!Begin(filled, total, maxed, out bool rowChanged)) return false;

            float scale = StjarnaPlugin.ClampedScale();
            float offset = StjarnaPlugin.VerticalOffset != null ? StjarnaPlugin.VerticalOffset.Value : 0f;
            if (leftClear < 0f) leftClear = 0f;
            // The cleared share is capped at three quarters, so at least a quarter of the slot
            // width is left for the stars.
            if (leftClear > 0.75f) leftClear = 0.75f;

            // The !_overLabel test forces a fresh layout when this component last sat over a
            // label.
            bool unchanged = !_overLabel
                && Mathf.Approximately(slotWidth, _basis)
                && Mathf.Approximately(scale, _scale)
                && Mathf.Approximately(offset, _offset)
                && Mathf.Approximately(leftClear, _leftClear);

            if (!unchanged || rowChanged)
            {
                _overLabel = false;
                _basis = slotWidth;
                _scale = scale;
                _offset = offset;
                _leftClear = leftClear;
                Place(total, slotWidth, scale, offset, leftClear);
            }

            _image.enabled = true;
            return true;
        }

        private void Place(int total, float slotWidth, float scale, float offset, float leftClear)
        {
            RectTransform rt = (RectTransform)_image.transform;

            // With a 70-pixel slot and a clearance of 0.25, 52.5 pixels remain, and Layout.RowSize
            // fits the row into that times the scale.
            float available = slotWidth * (1f - leftClear);
            Layout.RowSize(total, available * scale, out float width, out float height);
            rt.sizeDelta = new Vector2(width, height);

            float margin = slotWidth * Layout.TopInsetFraction;
            float nudge = slotWidth * (offset / 100f);
            // The anchors sit on the top edge, so a negative y moves the row down. With width 70
            // and offset 10 the nudge is 7 pixels further down, and a negative offset lifts the
            // row instead.
            float y = -(margin + nudge);

            if (leftClear <= 0f)
            {
                // Centred along the top edge.
                rt.anchorMin = new Vector2(0.5f, 1f);
                rt.anchorMax = new Vector2(0.5f, 1f);
                rt.pivot = new Vector2(0.5f, 1f);
                rt.anchoredPosition = new Vector2(0f, y);
                return;
            }

            // Pushed right, clear of the keybind number.
            rt.anchorMin = new Vector2(1f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(1f, 1f);
            rt.anchoredPosition = new Vector2(-slotWidth * Layout.RightInsetFraction, y);
        }

        public bool ApplyOverLabel(RectTransform label, int filled, int total, bool maxed)
        {
            if (label == null) return false;
            if (!Begin(filled, total, maxed, out bool rowChanged)) return false;

            float scale = StjarnaPlugin.ClampedScale();
            float height = label.rect.height;
            // A label that has not been laid out yet can report no height, so 18 is used in its
            // place.
            if (height <= 1f) height = 18f;

            bool unchanged = _overLabel
                && Mathf.Approximately(height, _basis)
                && Mathf.Approximately(scale, _scale);

            if (!unchanged || rowChanged)
            {
                _overLabel = true;
                _basis = height;
                _scale = scale;
                _offset = 0f;

                RectTransform rt = (RectTransform)_image.transform;
                // Copies the label's anchors, pivot and position, so the stars sit where the
                // number was.
                rt.anchorMin = label.anchorMin;
                rt.anchorMax = label.anchorMax;
                rt.pivot = label.pivot;
                rt.anchoredPosition = label.anchoredPosition;

                float pip = height * scale * 0.82f;
                // For a label 18 high at scale 1, pip is 14.76, so four stars make a row about 59
                // wide and 16 high.
                rt.sizeDelta = new Vector2(pip * total, pip * (13f / 12f));
            }

            _image.enabled = true;
            return true;
        }

        private bool Begin(int filled, int total, bool maxed, out bool rowChanged)
        {
            // The comparison is against the last counts stored. The zero-total branch stores them
            // too, so the first real row after a blank counts as a change.
            rowChanged = filled != _filled || total != _total || maxed != _maxed;

            if (total < 1)
            {
                _filled = filled;
                _total = total;
                _maxed = maxed;
                if (_image != null) _image.enabled = false;
                return false;
            }

            if (!EnsureImage()) return false;

            if (rowChanged)
            {
                _filled = filled;
                _total = total;
                _maxed = maxed;

                Sprite sprite = PipSprites.For(filled, total, maxed);
                if (sprite == null)
                {
                    _image.enabled = false;
                    return false;
                }
                _image.sprite = sprite;
            }

            return true;
        }

        public void Clear()
        {
            // These are zero rather than -1. A real row still differs in total, so the next Apply
            // swaps the sprite in again.
            _filled = 0;
            _total = 0;
            if (_image != null) _image.enabled = false;
        }

        /// <summary>
        /// Forgets the row and gives the slot back the game's own quality number: the grid's
        /// text component, or the crafting row's QualityLevel label.
        /// </summary>
        public void Restore()
        {
            Forget();
            InventoryElement element = GetComponent<InventoryElement>();
            if (element != null && element.m_quality != null) element.m_quality.enabled = true;
            Transform label = transform.Find("QualityLevel");
            if (label != null) label.gameObject.SetActive(true);
        }

        private bool EnsureImage()
        {
            if (_image != null) return true;

            GameObject go = new GameObject("StjarnaPips", typeof(RectTransform));
            RectTransform rt = (RectTransform)go.transform;
            rt.SetParent(transform, false);
            rt.localScale = Vector3.one;

            _image = go.AddComponent<Image>();
            // The stars take no pointer hits, so hovering and clicking still reach the slot
            // beneath.
            _image.raycastTarget = false;
            _image.type = Image.Type.Simple;
            _image.preserveAspect = false;

            // As the last child, the image draws above the slot's other images and text.
            rt.SetAsLastSibling();
            return true;
        }

        /// <summary>
        /// Drops the sprite and every cached measurement, so the next pass rebuilds the row.
        /// </summary>
        public void Forget()
        {
            // With the counts at -1, the next Begin sees a changed row and fetches a sprite from
            // the cache again. This matters after PipSprites.Reset has destroyed the old one.
            _filled = -1;
            _total = -1;
            _basis = -1f;
            _scale = -1f;
            _offset = float.NaN;
            if (_image != null)
            {
                _image.enabled = false;
                _image.sprite = null;
            }
        }
    }
}
