/*
 * Drops BossProjectile copies at random x positions at a fixed height, one per interval, for a
 * given duration. A single coroutine does the work; StartSpawning replaces it and StopSpawning
 * cancels it.
 */
using System.Collections;
using UnityEngine;

namespace EvroDor.Boss
{
    public sealed class BossProjectileSpawner : MonoBehaviour
    {
        [SerializeField] private BossProjectile _projectilePrefab;
        [SerializeField] private float _spawnInterval = 0.25f;
        [SerializeField] private float _spawnY = 6f;
        [SerializeField] private float _minX = -8f;
        [SerializeField] private float _maxX = 8f;

        private Coroutine _spawnRoutine;

        public void StartSpawning(float durationSeconds)
        {
            // Stopping first means at most one spawn loop runs at a time.
            StopSpawning();
            _spawnRoutine = StartCoroutine(SpawnForSeconds(durationSeconds));
        }

        public void StopSpawning()
        {
            if (_spawnRoutine != null)
            {
                StopCoroutine(_spawnRoutine);
                _spawnRoutine = null;
            }
        }

        private IEnumerator SpawnForSeconds(float durationSeconds)
        {
            // With no prefab, or with an interval of zero or less, nothing spawns.
            if (_projectilePrefab == null || _spawnInterval <= 0f)
            {
                yield break;
            }

            float elapsed = 0f;
            // Elapsed counts whole intervals. A duration of 1 with an interval of 0.25 spawns at
            // 0, 0.25, 0.5 and 0.75, four projectiles in all, and a duration of zero or less
            // spawns none.
            while (elapsed < durationSeconds)
            {
                SpawnOne();
                yield return new WaitForSeconds(_spawnInterval);
                elapsed += _spawnInterval;
            }
        }

        private void SpawnOne()
        {
            float x = Random.Range(_minX, _maxX);
            var pos = new Vector3(x, _spawnY, 0f);
            // Each copy is parented to the spawner, but pos is applied as a world position.
            Instantiate(_projectilePrefab, pos, Quaternion.identity, transform);
        }
    }
}
