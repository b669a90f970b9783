using UnityEngine;

namespace ArcadeStoneGenerator.Visuals
{
    /// <summary>
    /// Pure-visual mystic lodestone bob and spin — no game state, no new game assets.
    /// </summary>
    public class LodestoneBobber : MonoBehaviour
    {
        private Vector3 _basePos;
        private float _speed = 20.0f;

        private void Start()
        {
            // Captured once so the bob oscillates around the spawn height instead of drifting
            // upward.
            _basePos = transform.localPosition;
        }

        private void Update()
        {
            // Spin around Y axis
            transform.Rotate(Vector3.up, _speed * Time.deltaTime);

            // Bob up and down using sine wave
            float offsetY = Mathf.Sin(Time.time * 2.2f) * 0.035f;
            transform.localPosition = _basePos + new Vector3(0f, offsetY, 0f);
        }
    }
}
