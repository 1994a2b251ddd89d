/*
 * Drives a CanvasGroup overlay that starts opaque and fades out when the scene starts. On the
 * player's death it fades back in, then reloads the active scene after a delay. Only one tracked
 * fade coroutine runs at a time, because each fade stops the previous one. The completion
 * callbacks either turn off input blocking or start the reload.
 */
using System.Collections;
using EvroDor.Player;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EvroDor.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public sealed class GameOverOverlay : MonoBehaviour
    {
        [SerializeField] private PlayerHealth _playerHealth;
        [SerializeField] private float _fadeDuration = 0.8f;
        [SerializeField] private float _delayBeforeReload = 1f;

        private CanvasGroup _canvasGroup;
        private Coroutine _fadeRoutine;

        /// <summary>
        /// Awake runs before OnEnable, so a PlayerHealth found here is already available for the
        /// subscription there.
        /// </summary>
        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            if (_canvasGroup == null)
            {
                _canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            if (_playerHealth == null)
            {
                _playerHealth = FindObjectOfType<PlayerHealth>();
            }
        }

        private void Start()
        {
            _canvasGroup.alpha = 1f;
            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.interactable = true;
            FadeOut();
        }

        private void OnEnable()
        {
            if (_playerHealth != null)
            {
                _playerHealth.OnDied += HandlePlayerDied;
            }
        }

        private void OnDisable()
        {
            if (_playerHealth != null)
            {
                _playerHealth.OnDied -= HandlePlayerDied;
            }
        }

        private void HandlePlayerDied()
        {
            FadeIn();
        }

        private void FadeOut()
        {
            if (_fadeRoutine != null)
            {
                // A stopped fade never runs its callback. A fade-out cut short by death therefore
                // leaves raycast blocking on, which FadeIn sets anyway.
                StopCoroutine(_fadeRoutine);
            }

            _fadeRoutine = StartCoroutine(FadeCoroutine(1f, 0f, () =>
            {
                _canvasGroup.blocksRaycasts = false;
                _canvasGroup.interactable = false;
            }));
        }

        private void FadeIn()
        {
            if (_fadeRoutine != null)
            {
                StopCoroutine(_fadeRoutine);
            }

            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.interactable = true;

            _fadeRoutine = StartCoroutine(FadeCoroutine(0f, 1f, () =>
            {
                // The reload routine is not stored in _fadeRoutine, so a later FadeOut does not
                // cancel it.
                StartCoroutine(ReloadAfterDelay());
            }));
        }

        private IEnumerator FadeCoroutine(float from, float to, System.Action onComplete)
        {
            // The 0.01 floor avoids dividing by zero. Lerp clamps its factor, so a frame that
            // overshoots to elapsed 0.85 of a 0.8 duration still yields the target alpha.
            var duration = Mathf.Max(0.01f, _fadeDuration);
            var elapsed = 0f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                _canvasGroup.alpha = Mathf.Lerp(from, to, elapsed / duration);
                yield return null;
            }

            _canvasGroup.alpha = to;
            _fadeRoutine = null;
            onComplete?.Invoke();
        }

        private IEnumerator ReloadAfterDelay()
        {
            // WaitForSeconds uses scaled time, so a timeScale of 0 holds off the reload.
            yield return new WaitForSeconds(_delayBeforeReload);
            var scene = SceneManager.GetActiveScene();
            SceneManager.LoadScene(scene.buildIndex);
        }
    }
}
