using UnityEngine;

namespace ArcadeStoneGenerator.Visuals
{
    // Spins the object around the world up axis and bobs it around its start position.
    public class LodestoneBobber : MonoBehaviour
    {
        public float Speed = 20f;
        private Vector3 _basePos;

        private void Start()
        {
            _basePos = transform.localPosition;
        }

        private void Update()
        {
            transform.Rotate(Vector3.up, Speed * Time.deltaTime, Space.World);
            // Bobs ±0.035 units around the start position, with a period of about 2.86 s (2π /
            // 2.2).
            float bob = Mathf.Sin(Time.time * 2.2f) * 0.035f;
            transform.localPosition = _basePos + new Vector3(0f, bob, 0f);
        }
    }
}
