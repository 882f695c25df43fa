/*
 * Spins the Receiver transform when the Sender UI object is dragged, scaling the horizontal drag
 * by screen width so a full-width drag applies RotateSpeed once.
 */
using UnityEngine;

namespace Client.Common {
    internal sealed class RotateOnDrag : MonoBehaviour {
        public GameObject Sender;

        public Transform Receiver;

        public Vector3 RotateSpeed = Vector3.up;

        void Start () {
            if (Sender != null && Receiver != null) {
                UIEventListener.Get (Sender).onDrag += OnDrag;
            }
        }

        void OnDrag (GameObject go, Vector2 delta) {
            if (Receiver != null) {
                // Dividing by Screen.width makes the turn resolution-independent: a 540-pixel drag
                // on a 1080-wide screen rotates by half of RotateSpeed.
                Receiver.Rotate (RotateSpeed * delta.x / Screen.width);
            }
        }
    }
}
