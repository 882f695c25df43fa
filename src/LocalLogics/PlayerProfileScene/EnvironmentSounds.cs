/*
 * Plays a gull sound on the second sound channel: first after one second, then repeatedly after a
 * random delay between MinDelayForNextFX and MaxDelayForNextFX. The channel is stopped when the
 * component is disabled. Stopping it also cuts any other sound on that channel, such as the barrel
 * reward sound.
 */
using System.Collections;
using LeopotamGroup.Common;
using LeopotamGroup.FX;
using UnityEngine;

namespace Client.LocalLogics.PlayerProfileScene
{
    sealed class EnvironmentSounds : MonoBehaviour
    {
        public AudioClip GullFX;

        public float MinDelayForNextFX = 2f;

        public float MaxDelayForNextFX = 4f;

        IEnumerator Start()
        {
            float delay = 1f;

            while (true)
            {
                yield return new WaitForSeconds(delay);

                UnitySingleton<SoundManager>.Instance.PlayFX(GullFX, SoundFXChannel.Second, true);

                delay = Random.Range(MinDelayForNextFX, MaxDelayForNextFX);
            }
        }

        void OnDisable()
        {
            if (UnitySingleton<SoundManager>.IsInstanceCreated())
            {
                UnitySingleton<SoundManager>.Instance.StopFX(SoundFXChannel.Second);
            }
        }
    }
}
