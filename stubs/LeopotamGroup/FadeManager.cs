// Stand-in for LeopotamGroup's FadeManager (LeopotamGroup.FX), written for this project.
using System;
using LeopotamGroup.Common;
using UnityEngine;

namespace LeopotamGroup.FX {
    /// <summary>Screen fade value (0 clear, 1 dark) moved over time, kept across scenes.</summary>
    public sealed class FadeManager : UnitySingleton<FadeManager> {
        float _from;
        float _to;
        float _time;
        float _elapsed;
        bool _isFading;
        Action<object> _callback;
        object _param;

        /// <summary>Current fade value.</summary>
        public float Value { get; private set; }

        protected override void OnConstruct () {
            DontDestroyOnLoad (gameObject);
        }

        /// <summary>Sets the fade at once; option has no effect here.</summary>
        public void SetFade (float value, bool option = false) {
            Value = value;
        }

        /// <summary>Moves the fade to value over time seconds, then calls callback(param); replaces a running fade. option has no effect here.</summary>
        public void StartFadeTo (float value, float time, Action<object> callback = null, object param = null, bool option = false) {
            _from = Value;
            _to = value;
            _time = time;
            _elapsed = 0f;
            _callback = callback;
            _param = param;
            _isFading = true;
        }

        void Update () {
            if (!_isFading) {
                return;
            }
            _elapsed += Time.deltaTime;
            if (_elapsed < _time) {
                Value = Mathf.Lerp (_from, _to, _elapsed / _time);
                return;
            }
            Value = _to;
            _isFading = false;
            var callback = _callback;
            _callback = null;
            if (callback != null) {
                callback (_param);
            }
        }
    }
}
