/*
 * Loads another scene a set delay after the boss's health reaches zero. The event handler and the
 * per-frame check both go through TriggerLoad, whose flag lets only the first of them start the
 * loading coroutine. A BossHealth not set in the inspector is searched for in the scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EvroDor.Boss
{
    /// <summary>
    /// When the boss is defeated, waits a short delay then loads the next scene.
    /// Subscribes to BossHealth.OnDefeated and also polls the boss health.
    /// </summary>
    public sealed class BossDefeatSceneLoader : MonoBehaviour
    {
        [SerializeField] private BossHealth _bossHealth;
        [SerializeField] private float _delayBeforeLoad = 1f;
        [Tooltip("If set, loads this scene by name. Otherwise uses build index + 1.")]
        [SerializeField] private string _nextSceneName;

        /// <summary>
        /// Set once a load starts and never cleared here, so the coroutine starts at most once.
        /// </summary>
        private bool _loading;

        private void Awake()
        {
            if (_bossHealth == null)
            {
                _bossHealth = FindObjectOfType<BossHealth>();
            }
        }

        private void OnEnable()
        {
            if (_bossHealth == null)
            {
                _bossHealth = FindObjectOfType<BossHealth>();
            }
            // Only the instance found at enable time is subscribed; one found later in Update is
            // covered by polling alone.
            if (_bossHealth != null)
            {
                _bossHealth.OnDefeated += HandleBossDefeated;
            }
        }

        private void OnDisable()
        {
            if (_bossHealth != null)
            {
                _bossHealth.OnDefeated -= HandleBossDefeated;
            }
        }

        private void Update()
        {
            if (_loading) return;
            if (_bossHealth == null)
            {
                _bossHealth = FindObjectOfType<BossHealth>();
            }
            // Polling catches a defeat even when no event subscription exists.
            if (_bossHealth != null && _bossHealth.CurrentHealth <= 0f)
            {
                TriggerLoad();
            }
        }

        private void HandleBossDefeated()
        {
            TriggerLoad();
        }

        private void TriggerLoad()
        {
            if (_loading) return;
            _loading = true;
            StartCoroutine(LoadNextSceneAfterDelay());
        }

        private IEnumerator LoadNextSceneAfterDelay()
        {
            // The delay is measured in scaled time by WaitForSeconds.
            yield return new WaitForSeconds(_delayBeforeLoad);

            if (!string.IsNullOrEmpty(_nextSceneName))
            {
                SceneManager.LoadScene(_nextSceneName);
            }
            else
            {
                // Without a name the next build index is used, wrapping to 0 after the last:
                // active index 2 of 3 scenes gives 3, which is not below 3, so scene 0 loads.
                int nextIndex = SceneManager.GetActiveScene().buildIndex + 1;
                if (nextIndex < SceneManager.sceneCountInBuildSettings)
                {
                    SceneManager.LoadScene(nextIndex);
                }
                else
                {
                    SceneManager.LoadScene(0);
                }
            }
        }
    }
}
