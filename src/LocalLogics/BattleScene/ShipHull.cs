/*
 * Sets up a ship hull's look. SetSail loads a sail texture and puts it on one material shared by
 * every sail renderer. SetDamage spawns fire effects under the hull's fire points on first use,
 * then shows more of them as damage grows. SetMastState shows or hides all masts.
 */
using UnityEngine;

namespace Client.LocalLogics.BattleScene
{
    public sealed class ShipHull : MonoBehaviour
    {
        public const int HullCount = 21;
        public const int SailCount = 65;
        public const string SailsPath = "Sails/{0:D3}";
        const string ShipHullFirePath = "BattleScene/HullFire";
        const string ShaderParamLogoTexture = "_LogoTex";

        public MeshRenderer[] Sails;
        public GameObject[] Masts;
        public GameObject[] FirePlaces;
        public Transform Cannon;

        bool _isFireplaceSpawned;

        public Transform CachedTransform { get; private set; }

        private void Awake ()
        {
            CachedTransform = transform;
        }

        public void SetSail (int sailID)
        {
            if (Sails == null || Sails.Length == 0)
            {
                return;
            }
            var tex = GetSail (sailID);
            // release source material.
            var mat = Sails[0].material;
            Sails[0].material = null;
            // setup new texture into source material.
            mat.SetTexture (ShaderParamLogoTexture, tex);
            // assign source material into all renderers.
            foreach (var rend in Sails)
            {
                rend.sharedMaterial = mat;
            }
        }

        public void SetDamage (float damage)
        {
            if (FirePlaces != null)
            {
                if (!_isFireplaceSpawned)
                {
                    // Fire prefabs are spawned under the fire points only on the first call; later
                    // calls only toggle which fire points are active.
                    _isFireplaceSpawned = true;
                    var prefab = Resources.Load<GameObject> (ShipHullFirePath);
                    foreach (var fireRoot in FirePlaces)
                    {
                        var go = Instantiate (prefab);
                        go.transform.SetParent (fireRoot.transform, false);
                        go.transform.localRotation = Quaternion.identity;
                        go.transform.localPosition = Vector3.zero;
                    }
                }
                // Damage is clamped to 0..1 and scaled by 1.2. With 5 fire points, 0.5 gives
                // ceil(2.4) = 3 active, 1.0 gives ceil(4.8) = 5, and 0 gives none.
                var count = Mathf.CeilToInt (Mathf.Clamp01 (damage) * 1.2f * (FirePlaces.Length - 1));
                for (var i = 0; i < FirePlaces.Length; i++)
                {
                    FirePlaces[i].SetActive (i < count);
                }
            }
        }

        public static Texture2D GetSail (int sailID)
        {
            // Sail 12 loads "Sails/012".
            var path = string.Format (SailsPath, sailID);
            return Resources.Load<Texture2D> (path);
        }

        public void SetMastState (bool state)
        {
            if (Masts != null)
            {
                foreach (var mast in Masts)
                {
                    mast.SetActive (state);
                }
            }
        }
    }
}
