using System;
using LeopotamGroup.Common;
using UnityEngine;

namespace Client.Common {
    /// <summary>
    /// Manager for showing web pages into app window.
    /// </summary>
    internal sealed class WebViewManager : UnitySingleton<WebViewManager> {
        public delegate void OnEventHandler (string error, string data);

        /// <summary>
        /// Event raised on load complete. 'error' == null if success.
        /// </summary>
        public event OnEventHandler OnLoadUrl;

        /// <summary>
        /// Event raised when user tapped 'Done' button.
        /// </summary>
        public event Action OnClosedByUser;

        /// <summary>
        /// Is window visible.
        /// </summary>
        public bool IsVisible { get; private set; }

        /// <summary>
        /// On content evaluation callback.
        /// </summary>
        Action<string> _getContentCallback;

        /// <summary>
        /// Any UniWebView in the scene is reused as is, even one not made here. Only a view created
        /// here gets these event handlers attached.
        /// </summary>
        UniWebView InitWebView () {
            var web = FindObjectOfType<UniWebView> ();
            if (web != null) {
                return web;
            }
            var holder = new GameObject ();
            holder.transform.SetParent (transform);
            web = holder.AddComponent<UniWebView> ();
            web.insets = new UniWebViewEdgeInsets (0, 0, 0, 0);
            web.loadOnStart = false;
            web.url = string.Empty;
            web.autoShowWhenLoadComplete = false;
            web.OnLoadComplete += OnLoadCompleted;
            web.OnWebViewShouldClose += OnShouldClose;
            web.OnEvalJavaScriptFinished += OnJSEvalCompleted;
            return web;
        }

        /// <summary>
        /// Returning true lets the view close. Its object is destroyed, so the next call builds a
        /// fresh, empty view.
        /// </summary>
        bool OnShouldClose (UniWebView webView) {
            webView.Stop ();
            if (OnClosedByUser != null) {
                OnClosedByUser ();
            }
            Destroy (webView.gameObject);
            return true;
        }

        void OnLoadCompleted (UniWebView webView, bool success, string errorMessage) {
            if (OnLoadUrl != null) {
                // error is null on success. data is the URL the view ended on.
                OnLoadUrl (success ? null : errorMessage, webView.currentUrl);
            }
        }

        void OnJSEvalCompleted (UniWebView webView, string result) {
            if (_getContentCallback != null) {
                // Cleared before the call so the callback can start another GetContent request.
                var cb = _getContentCallback;
                _getContentCallback = null;
                cb (result);
            }
        }

        /// <summary>
        /// Show or hide view with web-page.
        /// </summary>
        /// <param name="state">State to set.</param>
        public void Show (bool state) {
            // Show(false) destroys the view. A later Show or LoadUrl gets a new blank view, so the
            // URL has to be loaded again.
            var web = InitWebView ();
            web.HideToolBar (false);
            if (state) {
                web.Show (false, UniWebViewTransitionEdge.None, 0.4f, null);
            } else {
                web.Stop ();
                web.Hide (false, UniWebViewTransitionEdge.None, 0.4f, null);
                Destroy (web.gameObject);
            }
        }

        /// <summary>
        /// Load page by url.
        /// </summary>
        /// <param name="url">An url.</param>
        public void LoadUrl (string url) {
            var web = InitWebView ();
            web.Stop ();
            web.Load (url);
        }

        /// <summary>
        /// Gets current web content.
        /// Warning: method is async!
        /// </summary>
        /// <param name="onCallback">Callback for provide content.</param>
        public void GetContent (Action<string> onCallback) {
            if (onCallback != null) {
                // Only one content request may be pending. A second caller gets null at once, and
                // a null callback is ignored.
                if (_getContentCallback != null && onCallback != null) {
                    onCallback (null);
                    return;
                }
                _getContentCallback = onCallback;
                // The result is the whole page HTML as a string.
                InitWebView ().EvaluatingJavaScript ("document.documentElement.outerHTML");
            }
        }
    }
}
