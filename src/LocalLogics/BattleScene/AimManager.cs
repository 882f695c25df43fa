/*
 * Drives the battle aim reticle from two steering wheels and a fire button, stores aim as
 * normalized angle and distance, and maps them onto Target inside the ship manager's bounds. The
 * cannon tracks Target every frame. Firing locks input, plays a random wheel recoil and camera
 * pitch, then unlocks. Hits show a fader and shake the camera. When IsDead is set, the aim drifts
 * back to the centre.
 */
using System;
using System.Collections;
using Client.Common;
using LeopotamGroup.Common;
using LeopotamGroup.FX;
using UnityEngine;

namespace Client.LocalLogics.BattleScene {
    internal sealed class AimManager : UnitySingleton<AimManager> {
        const float SpeedHorizontal = 0.001f;

        const float SpeedVertical = 0.001f;

        const float AfterFireLockTime = 0.5f;

        const int TrailVertexCount = 30;

        const float TrailWidthHalf = 0.05f;

        const float RecoilAngle = 270f;

        const float RecoilDistance = 320f;

        const float ShootBanking = 20f;

        public event Action OnUserFired = () => { };

        public Transform Target;

        public SteeringWheel WheelHorizontal;

        public SteeringWheel WheelVertical;

        public Transform EyeCamera;

        public GameObject FireButton;

        public TweenAlpha HitFader;

        public AnimationCurve ShootBankingCurve = AnimationCurve.Linear (0f, 0f, 1f, 1f);

        /// <summary>
        /// Cannon reference.
        /// </summary>
        public ShipCannon Cannon { get; set; }

        /// <summary>
        /// Allow user input.
        /// </summary>
        bool _allowUserInput;

        /// <summary>
        /// Half-width of the aim sweep in degrees; the target swings between -_maxAngle and
        /// +_maxAngle.
        /// </summary>
        float _maxAngle;

        float _maxDistance;

        float _minDistance;

        /// <summary>
        /// Normalized aim coordinates kept in 0..1; 0.5 angle means straight ahead.
        /// </summary>
        float _currAngle;

        float _currDistance;

        /// <summary>
        /// Bounds must be computed before SetPosition, which uses them to place Target.
        /// </summary>
        void Start () {
            DisableHitFader ();
            CalculateBounds ();
            WheelHorizontal.OnAngleChanged += OnInputHorizontal;
            WheelVertical.OnAngleChanged += OnInputVertical;
            UIEventListener.Get (FireButton).onClick += OnInputFire;
            SetPosition (Rng.GetFloatStatic (true), Rng.GetFloatStatic (true));
            // The field starts false, so this assignment passes the setter's change check and
            // pushes the enabled state to both wheels.
            AllowUserInput = true;
        }

        void CalculateBounds () {
            var max = UnitySingleton<ShipManager>.Instance.Bounds.max;
            var min = UnitySingleton<ShipManager>.Instance.Bounds.min;
            // The angle of the far side corner seen across the nearest depth limits how wide the
            // aim may turn.
            _maxAngle = Mathf.Atan2 (max.x, min.z) * Mathf.Rad2Deg;
            _minDistance = min.z;
            _maxDistance = max.z;
        }

        public Vector2 GetPosition () {
            return new Vector2 (_currAngle, _currDistance);
        }

        public void SetPosition (float angle, float distance) {
            _currAngle = Mathf.Clamp01 (angle);
            _currDistance = Mathf.Clamp01 (distance);
            ValidateAimPosition ();
        }

        /// <summary>
        /// Is dead effect is activated.
        /// </summary>
        public bool IsDead { get; set; }

        void Update () {
            if (Cannon != null) {
                Cannon.AimTo (Target.position);
            }
            if (IsDead) {
                // Lerp with deltaTime eases both values toward 0.5, centring the aim over a few
                // seconds.
                _currAngle = Mathf.Lerp (_currAngle, 0.5f, Time.deltaTime);
                _currDistance = Mathf.Lerp (_currDistance, 0.5f, Time.deltaTime);
                ValidateAimPosition ();
            }
        }

        void OnInputHorizontal (float delta) {
            // A wheel delta of 100 moves the aim by 0.1 of its range; subtracting makes the
            // direction opposite to the wheel's turn.
            _currAngle = Mathf.Clamp01 (_currAngle - delta * SpeedHorizontal);
            ValidateAimPosition ();
        }

        void OnInputVertical (float delta) {
            _currDistance = Mathf.Clamp01 (_currDistance - delta * SpeedVertical);
            ValidateAimPosition ();
        }

        void ValidateAimPosition () {
            // Distance is placed along local forward, then rotated around Y; for example, angle 0
            // gives -_maxAngle and distance 1 gives _maxDistance.
            Target.localPosition = Quaternion.Euler (0f, Mathf.Lerp (-_maxAngle, _maxAngle, _currAngle), 0f) *
                new Vector3 (0f, 0f, Mathf.Lerp (_minDistance, _maxDistance, _currDistance));
        }

        void OnInputFire (GameObject go) {
            // Input is ignored while UI is locked, during recoil, without a cannon, or while the
            // cannon reports itself locked.
            if (!Globals.IsUILocked && AllowUserInput && Cannon != null && !Cannon.IsLocked) {
                AllowUserInput = false;
                StartCoroutine (OnFire ());
            }
        }

        /// <summary>
        /// The loop lasts about AfterFireLockTime seconds; timeDiff is each frame's share of that,
        /// so the wheels turn in total close to the random recoil targets.
        /// </summary>
        IEnumerator OnFire () {
            Cannon.FireTo (Target.position, false);
            OnUserFired ();
            var t = 0f;
            var angleTarget = UnityEngine.Random.Range (-RecoilAngle, RecoilAngle);
            var distTarget = UnityEngine.Random.Range (-RecoilDistance, RecoilDistance);
            var timeDiff = 0f;
            while (t < 1f) {
                WheelHorizontal.Rotate (angleTarget * timeDiff);
                WheelVertical.Rotate (distTarget * timeDiff);
                EyeCamera.localRotation = Quaternion.Euler (-ShootBanking * ShootBankingCurve.Evaluate (t), 0f, 0f);
                yield return null;
                timeDiff = Time.deltaTime / AfterFireLockTime;
                t += timeDiff;
            }
            EyeCamera.localRotation = Quaternion.identity;
            // A dead player keeps input disabled after recoil ends.
            if (!IsDead) {
                AllowUserInput = true;
            }
        }

        public void Hit () {
            HitFader.gameObject.SetActive (true);
            HitFader.PlayForward ();
            // The fader is hidden 1 s after the latest hit: each hit drops the earlier queued call.
            CancelInvoke ("DisableHitFader");
            Invoke ("DisableHitFader", 1f);
            // The coroutine is started by name so this call can stop a running shake before a new
            // one restarts.
            StopCoroutine ("OnCameraShake");
            StartCoroutine ("OnCameraShake", EyeCamera);
        }

        IEnumerator OnCameraShake (Transform camera) {
            var waitHolder = new WaitForSeconds (TrailWidthHalf);
            // Runs 10 steps, each waiting 0.05 s, with offset radius shrinking from 0.18 to 0.
            for (int i = 0; i < TrailVertexCount / 3; i++) {
                camera.localPosition = UnityEngine.Random.insideUnitSphere * (TrailVertexCount / 3 - i - 1) * 0.02f;
                yield return waitHolder;
            }
            camera.localPosition = Vector3.zero;
        }

        void DisableHitFader () {
            HitFader.Sample (0f, true);
            HitFader.gameObject.SetActive (false);
        }

        public bool AllowUserInput {
            get { return _allowUserInput; }
            set {
                // Only forwards the state to the wheels when it actually changes.
                if (value != _allowUserInput) {
                    _allowUserInput = value;
                    WheelHorizontal.SetAllowUserInput (_allowUserInput);
                    WheelVertical.SetAllowUserInput (_allowUserInput);
                }
            }
        }
    }
}
