/*
 * Controls one ship cannon. Init sets its damage and cooldown, and AimTo turns its parent toward a
 * target. FireTo launches a pooled projectile and muzzle effect, kicks the barrel back and keeps
 * IsLocked set for about one cooldown. Update eases the visible recoil toward the distance OnFire
 * sets, so the coroutine only changes that target and the barrel slides smoothly. PowerupManager
 * raises damage through SetAdditionalDamage, which TotalDamage adds to the base on each shot.
 */
using Client.Common;
using LeopotamGroup.Common;
using UnityEngine;

namespace Client.LocalLogics.BattleScene
{
    public sealed class ShipCannon : MonoBehaviour
    {
        public const int CannonCount = 10;
        const float RecoilDistance = 1.0f;
        const string ProjectilePath = "BattleScene/Projectile";

        public Transform Muzzle;

        int _id;
        int _baseDamage;
        int _additionalDamage;
        float _recoilDistance;
        float _lastRecoilDistance;

        public Transform CachedTransform { get; private set; }
        public bool IsLocked { get; set; }
        public float Cooldown { get; private set; }
        public int BaseDamage { get { return _baseDamage; } }
        public int TotalDamage { get { return _baseDamage + _additionalDamage; } }

        private void Awake ()
        {
            CachedTransform = transform;
        }

        public void Init (int cannonID, int muzzleID)
        {
            _id = cannonID;
            _baseDamage = ParametersManager.Instance.GetFinalCannonPower (_id, muzzleID);
            // A new Init drops any powerup bonus.
            _additionalDamage = 0;
            Cooldown = ParametersManager.Instance.GetFinalCannonCooldown (_id);
        }

        public void SetAdditionalDamage (int damage)
        {
            _additionalDamage = damage;
        }

        public void AimTo (Vector3 target)
        {
            // Flattening the target to the cannon's height makes the parent turn only
            // horizontally.
            target.y = CachedTransform.position.y;
            var parent = CachedTransform.parent;
            parent.LookAt (target, parent.up);
        }

        public Vector3 GetProjectileStartPoint ()
        {
            // A point 0.8 units ahead along the muzzle's forward, or the cannon's own position
            // when no muzzle is set.
            return Muzzle != null ? Muzzle.TransformPoint (Vector3.forward * 0.8f) : CachedTransform.position;
        }

        public void FireTo (Vector3 target, bool autoFire)
        {
            IsLocked = true;
            StartCoroutine (OnFire (target, autoFire));
        }

        public void ResetMuzzleRotation ()
        {
            Muzzle.localRotation = Quaternion.identity;
        }

        private void Update ()
        {
            // Eases the shown recoil toward its target at a rate of 8 per second, pushing the
            // cannon back along its local -z.
            _lastRecoilDistance = Mathf.Lerp (_lastRecoilDistance, _recoilDistance, Time.deltaTime * 8.0f);
            CachedTransform.localPosition = -_lastRecoilDistance * Vector3.forward;
        }

        private System.Collections.IEnumerator OnFire (Vector3 target, bool isBot)
        {
            var shootFX = ShipManager.Instance.CannonShootFXes.Get ();
            shootFX.CachedTransform.position = GetProjectileStartPoint ();
            shootFX.CachedTransform.forward = Muzzle.forward;
            shootFX.Activate (true);
            var proj = ShipManager.Instance.StandardProjectiles.Get ().GetComponent<ShipProjectile> ();
            proj.Launch (TotalDamage, GetProjectileStartPoint (), target, isBot, 2.0f);
            _recoilDistance = RecoilDistance;
            // With a cooldown of 2, the barrel stays back for 1.5 s. Then t climbs by twice the
            // frame time, so the return takes about 0.5 s and the unlock comes close to the full
            // cooldown.
            yield return new WaitForSeconds (Cooldown - 0.5f);
            for (var t = 0.0f; t < 1.0f;)
            {
                _recoilDistance = Mathf.Lerp (_recoilDistance, 0, t);
                yield return null;
                t += Time.deltaTime * 2;
            }
            _recoilDistance = 0;
            IsLocked = false;
        }
    }
}
