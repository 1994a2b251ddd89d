/*
 * Loads a scene by build index a set delay after a BossHealth is defeated. Defeat is detected both
 * through the OnDefeated event and by checking CurrentHealth every frame in Update. TriggerLoad
 * starts the delayed load only once, so whichever path fires first wins and later triggers are
 * ignored.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EvroDor.Boss
{
    /// <summary>
    /// Attach to level 3's NPCs so that level transitions when the cave defeats the NPCs.
    /// Loads the configured scene when the boss (NPC) is defeated (e.g. after the cave's dragon attack).
    /// </summary>
    public sealed class NPCDefeatLoadScene : MonoBehaviour
    {
        [SerializeField] private BossHealth _bossHealth;
        [Tooltip("Scene build index to load (0 = main menu / first scene).")]
        [SerializeField] private int _sceneBuildIndex = 0;
        [SerializeField] private float _delayBeforeLoad = 1f;

        /// <summary>
        /// Set once a load is scheduled; it blocks repeat triggers and stops the per-frame checks.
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
            // Looks again in case no BossHealth existed when Awake ran.
            if (_bossHealth == null)
            {
                _bossHealth = FindObjectOfType<BossHealth>();
            }

            if (_bossHealth != null)
            {
                _bossHealth.OnDefeated += HandleDefeated;
            }
        }

        private void OnDisable()
        {
            if (_bossHealth != null)
            {
                _bossHealth.OnDefeated -= HandleDefeated;
            }
        }

        private void Update()
        {
            if (_loading)
            {
                return;
            }

            // Keeps searching every frame while no BossHealth is found, so one created later is
            // still picked up.
            if (_bossHealth == null)
            {
                _bossHealth = FindObjectOfType<BossHealth>();
            }

            if (_bossHealth != null && _bossHealth.CurrentHealth <= 0f)
            {
                TriggerLoad();
            }
        }

        private void HandleDefeated()
        {
            TriggerLoad();
        }

        private void TriggerLoad()
        {
            if (_loading)
            {
                return;
            }

            _loading = true;
            StartCoroutine(LoadAfterDelay());
        }

        private System.Collections.IEnumerator LoadAfterDelay()
        {
            yield return new WaitForSeconds(_delayBeforeLoad);
            // Clamps to valid build indices: with 5 scenes in the build, 9 becomes 4 and -1
            // becomes 0.
            SceneManager.LoadScene(Mathf.Clamp(_sceneBuildIndex, 0, SceneManager.sceneCountInBuildSettings - 1));
        }
    }
}
