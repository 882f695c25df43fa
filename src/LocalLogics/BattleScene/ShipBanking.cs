/*
 * Rocks an object in place each frame by rewriting its local pitch and roll, leaving yaw
 * untouched.
 */
using UnityEngine;

namespace Client.LocalLogics.BattleScene
{
    public sealed class ShipBanking : MonoBehaviour
    {
        public Vector2 BankPower = Vector2.one;
        public float Speed = 1f;

        Transform _cachedTransform;

        private void Start ()
        {
            _cachedTransform = transform;
        }

        private void LateUpdate ()
        {
            var t = Time.time * Speed;
            var current = _cachedTransform.localRotation.eulerAngles;
            current.x = Mathf.SmoothStep (-BankPower.x, BankPower.x, Mathf.PingPong (t, 1.0f));
            // Roll is offset a quarter cycle from pitch, so roll passes zero when pitch peaks.
            // With Speed 0.5, one full rock takes 4 seconds.
            current.z = Mathf.SmoothStep (-BankPower.y, BankPower.y, Mathf.PingPong (t + 0.5f, 1.0f));
            _cachedTransform.localRotation = Quaternion.Euler (current);
        }
    }
}
