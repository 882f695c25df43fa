using System;
using Client.Common;
using LeopotamGroup.Common;
using LeopotamGroup.FX;
using UnityEngine;

namespace Client.LocalLogics.BattleScene
{
    public sealed class SteeringWheel : MonoBehaviour
    {
        /// <summary>
        /// Max rotation angle.
        /// </summary>
        const float MaxAngle = 10;

        /// <summary>
        /// Rotor which will be spinned.
        /// </summary>
        public Transform Rotor;
        /// <summary>
        /// Obejcts which visible if rotor isn't moved.
        /// </summary>
        public GameObject[] StationarySprites;
        /// <summary>
        /// Objects which visible if rotor spinning.
        /// </summary>
        public GameObject[] MoveSprites;

        /// <summary>
        /// With no clip set, rotation is silent.
        /// </summary>
        public AudioClip RotateFX;

        // current rotation speed in degree per move
        public event Action<float> OnAngleChanged = delegate { };
        // allow change the speed or nor
        bool _allowUserInput = true;

        void OnEnable()
        {
            // This resets to the stationary sprites whenever the wheel is re-enabled.
            UpdateVisuals(false);
        }

        Vector2 _lastTouch;

        Transform _cachedTransform;

        void Start()
        {
            _cachedTransform = transform;
            UIEventListener l = UIEventListener.Get(Rotor.gameObject);
            l.onPress += OnPress;
            l.onDrag += OnDrag;
        }

        void OnPress(GameObject go, bool state)
        {
            // Visuals update even while input is locked, so a locked wheel still shows its pressed
            // state.
            UpdateVisuals(state);
            // if input locked then quit
            if (!_allowUserInput) { return; }

            // calculate start rotation
            if (state)
            {
                // The press point is stored in the wheel's local space, so later angles are
                // measured about its pivot.
                _lastTouch = _cachedTransform.InverseTransformPoint(UICamera.lastWorldPosition);
            }
        }

        void OnDrag(GameObject go, Vector2 delta)
        {
            UpdateVisuals(true);
            // if input locked then quit
            if (!_allowUserInput) { return; }

            Vector3 newVec = _cachedTransform.InverseTransformPoint(UICamera.lastWorldPosition);
            // The per-event turn is capped at ±10 degrees, so a fast drag turns the wheel less
            // than the finger moved.
            float angle = Mathf.Clamp(GetSignedAngle(_lastTouch, newVec), -MaxAngle, MaxAngle);
            // The last touch is stored raw, even when the angle was clamped, so no error builds up
            // across events.
            _lastTouch = newVec;
            Rotate(angle);
        }

        /// <summary>
        /// Is user input for rotating allow or not.
        /// </summary>
        public bool IsUserInputAllowed()
        {
            return _allowUserInput;
        }

        /// <summary>
        /// Change is can user spin steering wheel or not.
        /// </summary>
        public void SetAllowUserInput(bool state)
        {
            _allowUserInput = state;
        }

        /// <summary>
        /// Spin steering wheen with passed angle.
        /// </summary>
        public void Rotate(float alpha)
        {
            // Rotation is applied as a delta and the total angle is not limited. Listeners also
            // receive only the delta.
            Rotor.Rotate(0, 0, alpha, Space.Self);
            OnAngleChanged(alpha);

            if (alpha != 0 && RotateFX != null)
            {
                UnitySingleton<SoundManager>.Instance.PlayFX(RotateFX, SoundFXChannel.Third);
            }
        }

        void UpdateVisuals(bool inMove)
        {
            if (StationarySprites != null)
            {
                foreach (var sprite in StationarySprites)
                {
                    sprite.SetActive(!inMove);
                }
                // MoveSprites is only checked when StationarySprites is set. If MoveSprites is
                // null here, this throws.
                foreach (var sprite in MoveSprites)
                {
                    sprite.SetActive(inMove);
                }
            }
        }

        float GetSignedAngle(Vector2 a, Vector2 b)
        {
            // This is the signed angle between the two vectors, with counterclockwise positive.
            // For example (1,0) to (0,1) gives +90. Zero vectors give 0.
            return Mathf.Atan2(a.x * b.y - a.y * b.x, Vector2.Dot(a, b)) * Mathf.Rad2Deg;
        }
    }
}
