/*
 * Shows an image popup that grows from the last click point and shrinks back there when closed.
 * Callers set the sprite, resource, flags and click point; the first Update with a sprite not
 * named Background runs Init, which sizes and places the popup and adds it to the static _list.
 * Later Updates ease alpha, scale and position every frame and let movable popups be dragged. The
 * static _lock and _idMoving let one popup drag at a time and turn camera rotation off meanwhile;
 * close clears the lock and starts the shrink, after which the object destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

using System;

public class Popup : MonoBehaviour {
    /// <summary>
    /// Popups that have run Init and not yet been closed; isMouseOutsideAllPopup hit-tests only
    /// these.
    /// </summary>
    private static List<Popup> _list = new List<Popup> ();
    private static bool _lock = false;
    private static bool _mouseIn = false;
    /// <summary>
    /// Id of the popup being dragged, -1 when none; ids come from nb and start at 1, so -1 never
    /// matches one.
    /// </summary>
    private static int _idMoving = -1;

    private Resource _r;

    public int id;

    private float margin = 0.075f;    // taille du bord de l'écran

    /// <summary>
    /// nextPos is the open position; lastClicked is the click point the popup grows from and
    /// returns to.
    /// </summary>
    private Vector2 nextPos = Vector2.zero;
    private Vector2 lastClicked = Vector2.zero;
    private Vector2 lastClickedCenter = Vector2.zero;

    private Vector2 offset = Vector2.zero;

    private bool isPopup = true;
    private bool first = true;

    public GameObject btn_close;
    private bool isMovable = true;
    private bool isStable = true;
    private float size = 0.8f;
    private float sizeLarge = 1f;

    private Sprite t;
    private float ratio;
    private float w;
    private float h;


    private static int nb = 0;
    private int index;
    private int totalCount;

    private bool isS3d;

    public void Init () {
        // The sizes are written with a dot as decimal mark, read the same whatever the culture.
        size = float.Parse (Texts.@_ ("popupSize"), System.Globalization.CultureInfo.InvariantCulture);
        sizeLarge = float.Parse (Texts.@_ ("popupSizeLarge"), System.Globalization.CultureInfo.InvariantCulture);
        nb++;
        id = nb;

        gameObject.GetComponent<Image> ().sprite = t;

        // Neither movable nor stable means a full-size popup, which uses the large size.
        if (!isMovable && !isStable) {
            size = sizeLarge;
        }

        // A square texture keeps its pixel size, as dividing and multiplying by the scale factor
        // cancel out.
        if (t.texture.width == t.texture.height) {
            w = t.texture.width / Main.Instance.canvas.scaleFactor * Main.Instance.canvas.scaleFactor;
            h = t.texture.height / Main.Instance.canvas.scaleFactor * Main.Instance.canvas.scaleFactor;
        } else {
            if (!isMovable && !isStable && !isS3d) {
                // Example: screen height 1080, scale 1, size 1 and a 1600 x 900 texture give ratio
                // 0.5625, h = 1080 * 0.85 = 918 and w = 1632.
                ratio = (t.texture.height + 0f) / t.texture.width;
                h = size * (Screen.height * (1f - 2f * margin)) / Main.Instance.canvas.scaleFactor;
                w = h / ratio;
            } else {
                // Otherwise the popup is half the texture size times size, e.g. 1600 x 900 at 0.8
                // gives 640 x 360.
                w = t.texture.width / Main.Instance.canvas.scaleFactor * Main.Instance.canvas.scaleFactor / 2 * size;
                h = t.texture.height / Main.Instance.canvas.scaleFactor * Main.Instance.canvas.scaleFactor / 2 * size;
            }
        }

        Vector2 screenSize = new Vector2 (Screen.width / Main.Instance.canvas.scaleFactor, Screen.height / Main.Instance.canvas.scaleFactor);
        // The default nextPos centres the popup, with y negative going down the screen.
        float x = screenSize.x / 2 - w / 2;
        float y = -screenSize.y / 2 + h / 2;

        float posx = x;
        float posy = y;

        nextPos = new Vector2 (posx, posy);

        GetComponent<RectTransform> ().sizeDelta = new Vector2(w, h);

        // Movable popups open centred on the click, clamped so the top is not above 0, the bottom
        // stays on screen, the left edge is at least 100 and the right edge stays on screen; the
        // right-edge clamp runs last and wins on narrow screens. Example: a click at (50, -200)
        // with 640 x 360 gives (-270, -20), then x becomes 100.
        lastClickedCenter = lastClicked;
        lastClickedCenter.x -= w / 2;
        lastClickedCenter.y += h / 2;
        if (lastClickedCenter.y > 0) {
            lastClickedCenter.y = 0;
        }
        if (lastClickedCenter.y < -screenSize.y + h) {
            lastClickedCenter.y = -screenSize.y + h;
        }
        if (lastClickedCenter.x < 100) {
            lastClickedCenter.x = 100;
        }
        if (lastClickedCenter.x > screenSize.x - w) {
            lastClickedCenter.x = screenSize.x - w;
        }

        if (getIsMovable ()) {
            nextPos = lastClickedCenter;
        }

        // Starting at the click point lets the Update lerps carry the popup out to nextPos.
        GetComponent<RectTransform> ().anchoredPosition = lastClicked;

        // The close button is inset by 0.5% and sized at 6% of the screen width.
        btn_close.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-Screen.width * 0.005f / Main.Instance.canvas.scaleFactor, -Screen.width * 0.005f / Main.Instance.canvas.scaleFactor);
        btn_close.GetComponent<RectTransform> ().sizeDelta = new Vector2 (Screen.width * 0.06f / Main.Instance.canvas.scaleFactor, Screen.width * 0.06f / Main.Instance.canvas.scaleFactor);

        // IsOpen looks for this name; clearing first turns on the animation branch of Update.
        name = "img_popup_" + this._r.getId ().ToString ();
        first = false;
        _list.Add (this);
    }

    void Update () {
        // Every popup writes this each frame, so camera rotation stays off while any drag holds
        // the lock.
        CameraRotation.Instance.rotationEnabled = !_lock;

        if (!first) {
            float openAlpha = gameObject.GetComponent<Image> ().color.a;
            float openScale = gameObject.GetComponent<RectTransform> ().localScale.y;
            Vector2 pos = gameObject.GetComponent<RectTransform> ().anchoredPosition;

            // Lerping by deltaTime * transitionSpeed closes a share of the gap each frame, easing
            // toward the open values or, after close, toward zero and the click point.
            gameObject.GetComponent<Image> ().color = new Color (1, 1, 1, Mathf.Lerp (openAlpha, isPopup ? 1 : 0, Time.deltaTime * Vars.transitionSpeed));
            gameObject.GetComponent<RectTransform> ().localScale = new Vector3 (Mathf.Lerp (openScale, isPopup ? 1 : 0, Time.deltaTime * Vars.transitionSpeed), Mathf.Lerp (openScale, isPopup ? 1 : 0, Time.deltaTime * Vars.transitionSpeed), 1);
            gameObject.GetComponent<RectTransform> ().anchoredPosition = Vector2.Lerp(pos, isPopup ? nextPos : lastClicked, Time.deltaTime * Vars.transitionSpeed);

            // The object is destroyed only once it has shrunk below 0.01, so the closing animation
            // plays first.
            if (!isPopup && openScale < 0.01f) {
                Destroy (gameObject);
            }

            // Interactions sur des popups uniquement
            if (isMovable) {
                // deplacement curseur
                Rect r = new Rect (pos.x, -pos.y, w, h);
                // The hit rect and the mouse use y growing downward, hence the negated anchored y
                // here and in setLastClicked.
                Vector2 mousePosInScreen = Function.getNormalizedMousePosition () / Main.Instance.canvas.scaleFactor;
                if (r.Contains (mousePosInScreen) && Vars.eventSystem.currentSelectedGameObject != null && Vars.eventSystem.currentSelectedGameObject.name == gameObject.name) {
                    // A drag starts only on a press inside this popup while it is the selected UI
                    // object and no other drag is active; offset keeps the grab point under the
                    // cursor.
                    if (Input.GetMouseButtonDown (0) && !Popup._lock && Popup._idMoving == -1) {
                        Popup._lock = true;
                        Popup._idMoving = id;
                        offset.x = pos.x - mousePosInScreen.x;
                        offset.y = -pos.y - mousePosInScreen.y;
                        sendForward ();
                    }
                    if (Input.GetMouseButton (0) && Popup._idMoving == id) {
                        nextPos.x = mousePosInScreen.x + offset.x;
                        nextPos.y = -mousePosInScreen.y - offset.y;
                        // Setting the position directly as well as nextPos keeps the easing from
                        // lagging behind the cursor.
                        gameObject.GetComponent<RectTransform> ().anchoredPosition = nextPos;
                    }
                }
            }

            // Popups that are not stable close on any mouse press, even one outside them.
            if (!isStable && Input.GetMouseButtonDown (0)) {
                close ();
            }

            // Any movable popup that sees the release clears the shared drag state.
            if (Input.GetMouseButtonUp (0) && isMovable) {
                Popup._idMoving = -1;
                Popup._lock = false;
                CameraRotation.Instance.bouttonGaucheSourisEnfonce = false;
            }
        }

        // Init waits until the Image's sprite is no longer the one named Background, then adopts
        // it as t.
        if (first && GetComponent<Image> ().sprite.name != "Background") {
            setSprite (GetComponent<Image> ().sprite);
            Init ();
        }
    }

    public static bool isMouseOutsideAllPopup () {
        Vector2 mousePosInScreen = Function.getNormalizedMousePosition () / Main.Instance.canvas.scaleFactor;

        foreach (Popup popup in _list) {
            Vector2 pos = popup.gameObject.GetComponent<RectTransform> ().anchoredPosition;
            Rect r = new Rect (pos.x, -pos.y, popup.w, popup.h);
            if (r.Contains (mousePosInScreen)) {
                return false;
            }
        }
        return true;
    }

    public void sendForward () {
        // The last sibling is drawn above the other canvas siblings.
        transform.SetSiblingIndex (transform.parent.childCount - 1);
    }

    public static bool IsNotStableOpen () {
        // Children of the QUABETRO screen are scanned by name, so popups still closing count until
        // destroyed; each must carry a Popup component.
        foreach (Transform t in Main.Instance.screens.Find (x => x.name == "QUABETRO").transform) {
            if (t.gameObject.name.Contains ("img_popup")) {
                Popup p = t.gameObject.GetComponent<Popup> ();
                if (!p.getIsStable () && !p.getIsMovable ()) {
                    return true;
                }
            }
        }
        return false;
    }

    public static bool IsOpen (Resource r) {
        foreach (Transform t in Main.Instance.screens.Find (x => x.name == "QUABETRO").transform) {
            if (t.gameObject.name == "img_popup_" + r.getId ().ToString ()) {
                return true;
            }
        }
        return false;
    }

    public void setIndex (int i, int total) {
        index = i;
        totalCount = total;
    }

    public void setShowClose (bool b) {
        btn_close.GetComponent<Image> ().color = new Color (1, 1, 1, b ? 1 : 0);
    }

    public void setSprite (Sprite s) {
        t = s;
    }

    public void setResource (Resource r) {
        _r = r;
    }

    public void setIsMovable (bool b) {
        isMovable = b;
    }

    public void setIsStable (bool b) {
        isStable = b;
        btn_close.SetActive (b);
    }

    public void setIsS3d (bool b) {
        isS3d = b;
    }

    public void setLastClicked () {
        lastClicked = Function.getNormalizedMousePosition () / Main.Instance.canvas.scaleFactor;
        lastClicked.y = -lastClicked.y;
    }

    public bool getIsStable () {
        return isStable;
    }

    public bool getIsS3d () {
        return isS3d;
    }

    public bool getIsMovable () {
        return isMovable;
    }

    public void close () {
        // Leaving the list at once drops the popup from hit tests while it shrinks.
        _list.Remove (this);

        if (_r != null) {
            _r.releaseTextures ();
        }

        isPopup = false;
        Popup._lock = false;
    }
}
