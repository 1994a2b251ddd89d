using System.Collections;
using EvroDor.Player;
using UnityEngine;

namespace EvroDor.Boss
{
    /// <summary>
    /// Place in the scene (primary camera). When the player gets close to this trigger:
    /// optionally shows a background swipe (render or image on screen) right away,
    /// then after a delay activates its list: GameObjects set to SetActive(true) and
    /// call StartFight() on GameObjects (e.g. NPC, dragon). Projectiles must be spawned by NPC when chasing.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public sealed class ProximityActivationTrigger : MonoBehaviour
    {
        [Header("Trigger")]
        [SerializeField] private string _playerTag = "Player";

        [Header("Background swipe (visual cue when player gets close)")]
        [Tooltip("SpriteRenderer that will show the swipe image (e.g. on a child GameObject).")]
        [SerializeField] private SpriteRenderer _swipeSpriteRenderer;
        [Tooltip("Sprite/image to show when player gets close. Assign the swipe graphic here.")]
        [SerializeField] private Sprite _swipeSprite;
        [Tooltip("If true, swipe fades in over Swipe Fade Duration instead of appearing instantly.")]
        [SerializeField] private bool _swipeFadeTransition = true;
        [Tooltip("Duration of swipe fade-in (used when Swipe Fade Transition is true).")]
        [SerializeField] private float _swipeFadeDuration = 0.8f;

        [Header("Delay and activation")]
        [Tooltip("Seconds to wait after player gets close before starting NPC and dragons.")]
        [SerializeField] private float _delayBeforeStart = 3f;
        [Tooltip("GameObjects to SetActive(true) when player gets close (e.g. dragons that start disabled).")]
        [SerializeField] private GameObject[] _objectsToActivate = System.Array.Empty<GameObject>();
        [Tooltip("GameObjects to call StartFight() on (e.g. NPC that is already active but not chasing, dragon controllers). NPC: keep it active in scene, set Start On Enable = false, add here.")]
        [SerializeField] private GameObject[] _objectsToStartFight = System.Array.Empty<GameObject>();

        private bool _hasTriggered;

        private void Reset()
        {
            Collider2D c = GetComponent<Collider2D>();
            if (c != null) c.isTrigger = true;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Fires once for the life of this component, even if the player leaves and re-enters.
            if (_hasTriggered) return;
            if (!IsPlayer(other)) return;
            _hasTriggered = true;
            // The coroutine runs on this object; disabling it stops the sequence partway.
            StartCoroutine(ActivationSequence());
        }

        private IEnumerator ActivationSequence()
        {
            // Show swipe in background right away when player gets close (optionally fades in)
            if (_swipeSpriteRenderer != null)
            {
                if (_swipeSprite != null)
                    _swipeSpriteRenderer.sprite = _swipeSprite;
                if (!_swipeSpriteRenderer.enabled)
                    _swipeSpriteRenderer.enabled = true;
                // The alpha is set to 0 first so the fade always starts from invisible, whatever
                // color was set.
                if (_swipeFadeTransition && _swipeFadeDuration > 0f)
                {
                    Color c = _swipeSpriteRenderer.color;
                    _swipeSpriteRenderer.color = new Color(c.r, c.g, c.b, 0f);
                    // The wait delay starts only after the fade ends, so with defaults the fight
                    // starts about 3.8 seconds after entry.
                    yield return FadeSwipe(0f, 1f, _swipeFadeDuration);
                }
            }

            // Wait after swipe is visible
            yield return new WaitForSeconds(_delayBeforeStart);

            // Activate objects that were waiting (e.g. dragons)
            for (int i = 0; i < _objectsToActivate.Length; i++)
            {
                if (_objectsToActivate[i] != null)
                    _objectsToActivate[i].SetActive(true);
            }

            // Ensure NPC/dragons are active (when combined with delay), then tell NPC to start chasing/attacking
            for (int i = 0; i < _objectsToStartFight.Length; i++)
            {
                if (_objectsToStartFight[i] == null) continue;
                // Activated first because SendMessage does not reach scripts on an inactive
                // object.
                if (!_objectsToStartFight[i].activeSelf)
                    _objectsToStartFight[i].SetActive(true);
                // SendMessage reaches every StartFight method on the object, so one entry can
                // start several controllers; objects with none are skipped without error.
                _objectsToStartFight[i].SendMessage("StartFight", SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>Fades the swipe sprite from one alpha to another over duration.</summary>
        private IEnumerator FadeSwipe(float fromAlpha, float toAlpha, float duration)
        {
            if (_swipeSpriteRenderer == null || duration <= 0f) yield break;
            Color c = _swipeSpriteRenderer.color;
            float r = c.r, g = c.g, b = c.b;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                // Time.deltaTime is added before the lerp, so the first frame already shows some
                // alpha.
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                float a = Mathf.Lerp(fromAlpha, toAlpha, t);
                _swipeSpriteRenderer.color = new Color(r, g, b, a);
                yield return null;
            }
            // Set the end alpha exactly, since the last step may overshoot.
            _swipeSpriteRenderer.color = new Color(r, g, b, toAlpha);
        }

        private bool IsPlayer(Collider2D other)
        {
            if (other == null) return false;
            if (!string.IsNullOrEmpty(_playerTag) && other.CompareTag(_playerTag)) return true;
            return other.GetComponentInParent<PlayerController2D>() != null;
        }
    }
}
