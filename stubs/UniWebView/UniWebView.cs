// Stand-in for the UniWebView web-view plugin (UniWebView, UniWebViewEdgeInsets, UniWebViewTransitionEdge), written for this project.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>Margins of the web view on the screen.</summary>
public class UniWebViewEdgeInsets {
    /// <summary>Margins in points.</summary>
    public int top, left, bottom, right;

    /// <summary>Sets the margins.</summary>
    public UniWebViewEdgeInsets (int top, int left, int bottom, int right) {
        this.top = top;
        this.left = left;
        this.bottom = bottom;
        this.right = right;
    }
}

/// <summary>Side the view slides in from or out to.</summary>
public enum UniWebViewTransitionEdge {
    /// <summary>No slide.</summary>
    None,
    /// <summary>From the top.</summary>
    Top,
    /// <summary>From the left.</summary>
    Left,
    /// <summary>From the bottom.</summary>
    Bottom,
    /// <summary>From the right.</summary>
    Right
}

/// <summary>
/// A web view: loads pages over HTTP (the http_proxy setting applies, redirects are followed)
/// and reports back on the main thread, in Update.
/// </summary>
public class UniWebView : MonoBehaviour {
    /// <summary>Handler of a finished load.</summary>
    public delegate void LoadCompleteDelegate (UniWebView webView, bool success, string errorMessage);

    /// <summary>Handler asked whether the view may close; true closes it.</summary>
    public delegate bool WebViewShouldCloseDelegate (UniWebView webView);

    /// <summary>Handler of a script result.</summary>
    public delegate void EvalJavaScriptFinishedDelegate (UniWebView webView, string result);

    static readonly HttpClient Http = new HttpClient ();

    /// <summary>Raised when a load ends: success, or the error text.</summary>
    public event LoadCompleteDelegate OnLoadComplete;

    /// <summary>Raised when Done is pressed.</summary>
    public event WebViewShouldCloseDelegate OnWebViewShouldClose;

    /// <summary>Raised with the result of EvaluatingJavaScript.</summary>
    public event EvalJavaScriptFinishedDelegate OnEvalJavaScriptFinished;

    /// <summary>Margins on the screen.</summary>
    public UniWebViewEdgeInsets insets;

    /// <summary>Load url at Start.</summary>
    public bool loadOnStart;

    /// <summary>Address loaded at Start.</summary>
    public string url;

    /// <summary>Show the view when a load succeeds.</summary>
    public bool autoShowWhenLoadComplete;

    /// <summary>Address of the shown page, after redirects.</summary>
    public string currentUrl { get; private set; }

    /// <summary>The view is on screen.</summary>
    public bool isShown { get; private set; }

    Task<Tuple<string, string>> _loading;

    string _html = string.Empty;

    bool _evaluating;

    /// <summary>Starts loading the address in the background.</summary>
    public void Load (string address) {
        _loading = Fetch (address);
    }

    /// <summary>Forgets the load in progress.</summary>
    public void Stop () {
        _loading = null;
    }

    /// <summary>Shows the view, then calls finished.</summary>
    public void Show (bool fade, UniWebViewTransitionEdge edge, float duration, Action finished) {
        isShown = true;
        if (finished != null) {
            finished ();
        }
    }

    /// <summary>Hides the view, then calls finished.</summary>
    public void Hide (bool fade, UniWebViewTransitionEdge edge, float duration, Action finished) {
        isShown = false;
        if (finished != null) {
            finished ();
        }
    }

    /// <summary>Hides the tool bar (this view draws none).</summary>
    public void HideToolBar (bool animate) {
    }

    /// <summary>
    /// Runs a script; only "document.documentElement.outerHTML" is understood: the page's HTML
    /// is raised with OnEvalJavaScriptFinished on the next Update.
    /// </summary>
    public void EvaluatingJavaScript (string script) {
        _evaluating = true;
    }

    /// <summary>The Done button: asks OnWebViewShouldClose and hides the view when it answers true.</summary>
    public void PressDone () {
        if (OnWebViewShouldClose == null || OnWebViewShouldClose (this)) {
            Hide (false, UniWebViewTransitionEdge.None, 0f, null);
        }
    }

    static async Task<Tuple<string, string>> Fetch (string address) {
        using (var response = await Http.GetAsync (address)) {
            var html = await response.Content.ReadAsStringAsync ();
            return Tuple.Create (response.RequestMessage.RequestUri.AbsoluteUri, html);
        }
    }

    void Start () {
        if (loadOnStart) {
            Load (url);
        }
    }

    void Update () {
        if (_loading != null && _loading.IsCompleted) {
            var done = _loading;
            _loading = null;
            if (done.Status != TaskStatus.RanToCompletion) {
                if (OnLoadComplete != null) {
                    OnLoadComplete (this, false, done.IsFaulted ? done.Exception.GetBaseException ().Message : "The request timed out.");
                }
            } else {
                currentUrl = done.Result.Item1;
                _html = done.Result.Item2;
                if (autoShowWhenLoadComplete) {
                    isShown = true;
                }
                if (OnLoadComplete != null) {
                    OnLoadComplete (this, true, null);
                }
            }
        }
        if (_evaluating) {
            _evaluating = false;
            if (OnEvalJavaScriptFinished != null) {
                OnEvalJavaScriptFinished (this, _html);
            }
        }
    }
}
