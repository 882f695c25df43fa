// Stand-in for LeopotamGroup's TutorialManager and TutorialMask (LeopotamGroup.Tutorials), written for this project.
using System;
using LeopotamGroup.Common;
using UnityEngine;

namespace LeopotamGroup.Tutorials {
    /// <summary>Tutorial steps, one bit each.</summary>
    [Flags]
    public enum TutorialMask {
        Bit00 = 1,
        Bit01 = 2,
        Bit02 = 4
    }

    /// <summary>Passed tutorial steps, kept in PlayerPrefs; the manager is kept across scenes.</summary>
    public sealed class TutorialManager : UnitySingleton<TutorialManager> {
        const string MaskKey = "tutorial.mask";

        /// <summary>The bits set so far.</summary>
        public TutorialMask Mask {
            get { return (TutorialMask) PlayerPrefs.GetInt (MaskKey, 0); }
            private set { PlayerPrefs.SetInt (MaskKey, (int) value); }
        }

        protected override void OnConstruct () {
            DontDestroyOnLoad (gameObject);
        }

        /// <summary>Sets every bit, or clears them.</summary>
        public void SetAll (bool state) {
            Mask = (TutorialMask) (state ? -1 : 0);
        }

        /// <summary>True when all bits of mask are set.</summary>
        public bool ValidateMask (TutorialMask mask) {
            return (Mask & mask) == mask;
        }

        /// <summary>Sets the lowest unset bit.</summary>
        public void RaiseNextBit () {
            var mask = (int) Mask;
            Mask = (TutorialMask) (mask | (~mask & (mask + 1)));
        }

        /// <summary>Clears every bit; option has no effect here.</summary>
        public void ClearAllData (bool option) {
            Mask = 0;
        }
    }
}
