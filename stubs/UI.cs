// Stand-in for Unity UI (Image, Slider, Text): they draw nothing and keep their values.
namespace UnityEngine.UI
{
    public sealed class Image : Behaviour
    {
        private float _fillAmount = 1f;

        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public Sprite sprite { get; set; }
        public Type type { get; set; }

        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }
    }

    public sealed class Slider : Behaviour
    {
        private float _minValue;
        private float _maxValue = 1f;
        private float _value;

        public float minValue
        {
            get => _minValue;
            set
            {
                _minValue = value;
                this.value = _value;
            }
        }

        public float maxValue
        {
            get => _maxValue;
            set
            {
                _maxValue = value;
                this.value = _value;
            }
        }

        public float value
        {
            get => _value;
            set => _value = Mathf.Clamp(value, _minValue, _maxValue);
        }
    }

    public sealed class Text : Behaviour
    {
        /// <summary>
        /// An unset text reads null here, while Unity's Text starts with an empty string.
        /// </summary>
        public string text { get; set; }
    }
}
