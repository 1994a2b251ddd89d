// Stand-in for TextMesh Pro's TMP_InputValidator and Feel's MMFeedbacks and MMProgressBar: only the
// members src/ calls. Own code written from the callers; they play and draw nothing.
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }
}

namespace MoreMountains.Feedbacks
{
    public class MMFeedbacks : MonoBehaviour
    {
        internal int _plays;
        internal Vector3 _lastPosition;
        internal float _lastIntensity;

        public void PlayFeedbacks()
        {
            PlayFeedbacks(transform.position);
        }

        public void PlayFeedbacks(Vector3 position, float feedbacksIntensity = 1f, bool forceRestart = false)
        {
            _plays++;
            _lastPosition = position;
            _lastIntensity = feedbacksIntensity;
        }
    }
}

namespace MoreMountains.Tools
{
    public class MMProgressBar : MonoBehaviour
    {
        internal float _fill;

        public void UpdateBar(float currentValue, float minValue, float maxValue)
        {
            _fill = maxValue > minValue ? Mathf.Clamp01((currentValue - minValue) / (maxValue - minValue)) : 0f;
        }
    }
}
