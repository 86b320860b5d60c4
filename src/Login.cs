/*
 * Draws and runs an immediate-mode login and sign-up screen, sends credentials to server scripts,
 * and hands control to the rest of the app once access is granted. Init must run first: it sizes
 * the GUI styles from screen width and DPI, loads the textures OnGUI draws, fills the fields from
 * remembered values and may grant access straight away from a stored session timestamp. OnGUI
 * redraws the form for the static state each frame and starts the login, signup and ping
 * coroutines. Those coroutines put form values into the shared WWWCall.data payload, read the
 * reply and set the static _error message shown under the form. A slide-in popup, animated from
 * Update, shows either the relogin reminder or the terms text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class Login: MonoBehaviour
{
    #region Variables
    /// <summary>
    /// Inspector values; Init copies these two into the static baseUrl and scriptFolder, which
    /// login and signup join with a script file name to build each request URL.
    /// </summary>
    public string _baseUrl = "https://security.example";
    public string _scriptFolder = "/";
    public static string baseUrl="";
    public static string scriptFolder="";
    /// <summary>
    /// Sent as "clientId" with login and as "client" with signup.
    /// </summary>
    public int clientId = 1;

    private string userMail = "";
    private string userPhone = "";
    private string npiNumber = "";
    private string userPassword = "";
    private string userSociety = "";
    private string userWebsite = "";
    private string userFirstName = "";
    private string userLastName = "";
    private string userFunction = "";

    /// <summary>
    /// When false, the sign-up form skips the NPI row and npiNumber stays empty, so signup sends
    /// "N/A" for it.
    /// </summary>
    public bool showNpiField = false;
    public bool showTermsAndConditions = false;

    /// <summary>
    /// Session length in days counted from the "ticks" timestamp saved at login. With loginDays 30
    /// and recal 2, Init grants access silently below 28 elapsed days, shows the relogin popup at
    /// 28 or 29, and drops the session from 30 on.
    /// </summary>
    public int loginDays = 30;
    public int recal = 2;

    /// <summary>
    /// Selects which form OnGUI draws and which popup text and button actions apply; NONE has no
    /// case in any switch, so it draws no form.
    /// </summary>
    public enum STATE
    {
        NONE,LOGIN,SIGNUP
    }
    /// <summary>
    /// Static, so the current form outlives this component instance; signup sets it back to LOGIN
    /// after its result has been shown.
    /// </summary>
    public static STATE state = STATE.LOGIN;
    public static bool _isTimeOut=false;
    /// <summary>
    /// Set by accessGranted; Init checks it so no ping starts when the stored session already
    /// granted access.
    /// </summary>
    private bool granted = false;
    /// <summary>
    /// Message drawn under the form on every OnGUI pass; coroutines and setError write it, and an
    /// empty string shows nothing.
    /// </summary>
    static string _error="";
    
    private Texture2D _check;
    private Texture2D _uncheck;
    private Texture2D _white;
    private Texture2D _black;
    private Texture2D _logo;
    private Texture2D _spinner;

    /// <summary>
    /// Width in pixels of the black frame drawn around the popup window.
    /// </summary>
    private int mentionsBorder = 1;

    /// <summary>
    /// Styles set in the inspector; Init overwrites their font sizes, colours, padding and
    /// backgrounds, so inspector values for those properties do not survive.
    /// </summary>
    public GUIStyle input;
    public GUIStyle label;
    public GUIStyle error;
    public GUIStyle enter;
    public GUIStyle popupTitle;
    public GUIStyle popupContent;
    public GUIStyle rememberMe;

    /// <summary>
    /// Scroll position of the popup text; showPopup resets it to the top each time the popup opens.
    /// </summary>
    Vector2 scrollMentions = Vector2.zero;

    /// <summary>
    /// Extra scale for high-DPI screens, from 1 up to maxSizeMultiplicator; see Init for how DPI
    /// maps into this range.
    /// </summary>
    float sizeMultiplicator = 1f;
    float maxSizeMultiplicator=1.55f;

    public List<GameObject> deactivatedGameObjects = new List<GameObject>();
    List<bool> deactivatedGameObjectInitialState = new List<bool>();

    /// <summary>
    /// Spinner rotation in degrees, advanced by each OnGUI pass that draws the spinner.
    /// </summary>
    float rotAngle;

    /// <summary>
    /// State of the REMEMBER ME checkbox; setupLogin sets it from stored preferences and SeSouvenir
    /// reads it after a successful login.
    /// </summary>
    bool _rememberMe;
    /// <summary>
    /// Static flag that, when true, keeps the spinner drawn and stops Init from pinging; in this
    /// class it is only ever set to false.
    /// </summary>
    static bool loggedIn = false;

    #region Strings
    /// <summary>
    /// User-facing texts, public so they can be changed in the inspector; they are shown through
    /// _error or on buttons and popups.
    /// </summary>
    public string logingInString = "Logging in...";
    public string verifyingConnectionString = "Verifying internet connexion...";
    public string registeringString = "Registering...";
    public string loggedInString = "Logged in...";
    public string offlineLoginString = "Offline login...";
    public string noAccesString = "You don't have access to this application.";
    public string wrongPasswordString = "Wrong password.";
    public string wrongEmailString = "Wrong email.";
    public string alreadyRegisteredString = "A user is already registered with this email.";
    public string emailSentString = "An email has been sent to the administrator. You will also receive an email as soon as your registration is validated.";
    public string emailErrorString = "An error has occured when sending the email to the administrator. Please contact him for further information.";
    public string emailNotValidString = "The email you entered is not valid.";
    public string fillAllFieldsString = "You have to fill all the fields with an *.";
    public string noConnectionString = "No internet connexion detected.";
    public string noAdminError = "There is no administrator for this client.";
    public string rememberMeString = "You need to have checked 'Remember me' the last time you logged in for an 'offline' session";

    /// <summary>
    /// Title and body of the popup shown in SIGNUP state before registering, when
    /// showTermsAndConditions is set.
    /// </summary>
    public string mentionsLegalesTitle = "Mentions Légales";
    public string mentionsLegalesContent = "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Donec nisi massa, mattis eu congue id, ornare molestie sapien. In ac ultricies metus, non faucibus neque. Mauris sit amet magna id orci pretium vestibulum. Curabitur sit amet massa vitae leo ultrices aliquam quis vel nisi. Maecenas convallis turpis ut nunc eleifend mollis. Class aptent taciti sociosqu ad litora torquent per conubia nostra, per inceptos himenaeos. Aenean vel pretium justo. Nullam eu leo massa. Maecenas congue eu metus vitae dignissim. Praesent sit amet mollis orci. In venenatis bibendum risus eget placerat.\n\nPellentesque in diam volutpat ante lobortis aliquet. Pellentesque sed est ut leo blandit ornare faucibus sed diam. Cras consequat, tellus at lobortis eleifend, justo tortor ornare dui, mollis imperdiet lacus lorem ac diam. Ut ut interdum lectus, vel suscipit leo. Curabitur non mattis felis. Integer iaculis rutrum massa, vitae condimentum velit euismod in. Duis imperdiet urna mi, nec laoreet felis porttitor nec. Cum sociis natoque penatibus et magnis dis parturient montes, nascetur ridiculus mus. Phasellus vitae magna felis. Lorem ipsum dolor sit amet, consectetur adipiscing elit. Donec at nisi ut magna consectetur volutpat vel at orci. Etiam condimentum, sem a ullamcorper viverra, felis enim gravida orci, ullamcorper molestie lectus arcu a arcu. Cras nec dui diam. Cras fermentum interdum lacus in luctus. Maecenas pellentesque urna massa, quis luctus velit iaculis ut.\n\nProin dapibus, ante vitae gravida pellentesque, quam tortor luctus ante, non porttitor ipsum odio id lectus. Duis eu elit vitae ante varius rhoncus. Aenean ac fermentum augue. Suspendisse potenti. Integer congue, eros at tincidunt cursus, purus felis condimentum mauris, at pulvinar nisl nunc volutpat tellus. Integer imperdiet elit nulla, ut lobortis nunc mollis vitae. Sed rhoncus sollicitudin dui, blandit auctor sapien placerat at. Suspendisse sapien nunc, aliquam ac massa eu, gravida dapibus sapien. Suspendisse nec justo pellentesque, placerat nunc eu, convallis sapien. Cum sociis natoque penatibus et magnis dis parturient montes, nascetur ridiculus mus. Ut bibendum, nibh vitae venenatis fringilla, tellus nulla pharetra elit, in adipiscing magna purus et lorem. In quis orci tellus.\n\nMauris adipiscing nisi dignissim quam sodales laoreet. Donec id consectetur tellus, eu mattis est. In hac habitasse platea dictumst. Duis luctus sapien sed accumsan molestie. Vestibulum consectetur elit ut dui cursus rutrum. Vestibulum ipsum libero, ornare sit amet auctor eget, ultrices a ipsum. Fusce at sapien eu dui lacinia placerat. Donec euismod accumsan felis non accumsan. In mattis enim in facilisis viverra. Vestibulum quis tortor nec leo pellentesque molestie. Ut sed iaculis lorem. Curabitur pellentesque dapibus enim, ut ornare augue laoreet id. Nulla sapien libero, rhoncus sed enim ac, fringilla consequat dolor. Maecenas gravida lacus libero, non egestas quam dignissim sed. Nam vel urna risus.\n\nUt quis elementum diam. Praesent blandit, turpis sed fringilla venenatis, tellus mi tincidunt arcu, sed ornare nibh nunc vel nisi. Vestibulum porttitor risus placerat, laoreet elit at, vestibulum arcu. Sed malesuada ligula eget leo condimentum dapibus. Morbi lobortis lorem nec lectus sagittis sodales vel sit amet erat. Mauris hendrerit justo ut sapien blandit egestas. Ut dui velit, elementum at auctor at, molestie sed mauris. Suspendisse enim justo, imperdiet in dignissim vel, bibendum eu ante. Curabitur ultrices facilisis iaculis. Suspendisse bibendum pretium urna a volutpat. Cras convallis, orci porttitor vulputate vehicula, libero mi porttitor nisl, a vehicula tellus ante a ipsum. Phasellus vitae metus quis massa molestie porttitor.";

    /// <summary>
    /// Title and body of the popup Init shows when the stored session is close to expiring.
    /// </summary>
    public string reloginTitle = "Session will expire soon.";
    public string reloginString = "Your login session is about to expire, please relog into the application before losing access.";
    #endregion

    /// <summary>
    /// Vertical shift of the popup in pixels: 0 is its resting place and a negative value moves it
    /// up past the top of the screen.
    /// </summary>
    float offset;
    /// <summary>
    /// Direction of the popup animation: true slides toward offset 0, false slides away and ends by
    /// clearing popup.
    /// </summary>
    bool open;
    /// <summary>
    /// Makes Update call manageAnimPopup; showPopup and hidePopup set it and nothing here clears
    /// it, so offset keeps easing toward its target.
    /// </summary>
    bool animPopup;
    /// <summary>
    /// While true, OnGUI draws the popup in place of the login or sign-up form.
    /// </summary>
    bool popup;
    #endregion
    /// <summary>
    /// Static database that login stores each server reply into as the "login" table before reading
    /// it.
    /// </summary>
    public static Database dbb= new Database();

    /// <summary>
    /// Form rectangle rebuilt on every OnGUI pass; manageAnimPopup and showPopup read the last one
    /// to work out how far off screen the popup starts and ends.
    /// </summary>
    Rect r = new Rect();
    #region TouchScreenKeyboard
    /// <summary>
    /// Width-based scale with 1024 pixels as the reference width, times sizeMultiplicator; it
    /// drives font sizes, padding and the checkbox size.
    /// </summary>
    float screenPixelRatio;
    /// <summary>
    /// Same ratio without the DPI factor; only the logo is scaled with it.
    /// </summary>
    float baseScreenPixelRatio;
    TouchScreenKeyboard kbMail;
    TouchScreenKeyboard kbDefault;
    /// <summary>
    /// True while a touch keyboard opened by manageTouchScreenKeyboard is in use, so that method
    /// does not open a new keyboard on every frame.
    /// </summary>
    bool keyboardIsOpen;
    private string tempString="";
    #endregion

    void Awake()
    {
    }

    /// <summary>
    /// Sets up the screen and decides whether a login is needed; must be called before the first
    /// OnGUI pass, because OnGUI reads the textures loaded here, for example _logo.width.
    /// </summary>
    public void Init()
    {
        // Example: a 2048-pixel-wide screen gives 2048 / 1024 = 2.
        screenPixelRatio = (float)Screen.width / 1024f;
        baseScreenPixelRatio = screenPixelRatio;
        // DPI is mapped to 0..1 over the 300..401 range, raised to the power 0.25 and lerped from
        // 1 to 1.55. At 350.5 dpi: 50.5 / 101 = 0.5, 0.5^0.25 ≈ 0.84, 1 + 0.55 × 0.84 ≈ 1.46; at
        // 300 dpi or less it is 1, and at 401 or more it is 1.55.
        sizeMultiplicator = Mathf.Clamp(Mathf.Lerp(1, maxSizeMultiplicator, Mathf.Pow(Mathf.InverseLerp(300, 401, Screen.dpi), .25f)),1,maxSizeMultiplicator);
        screenPixelRatio *= sizeMultiplicator;
        // Copied into statics because login and signup build their URLs from the static fields.
        baseUrl = _baseUrl;
        scriptFolder = _scriptFolder;

        // Resources.Load returns null when a path is missing, and OnGUI draws these without
        // checking, so each of these files must exist under a Resources folder.
        _white = Resources.Load("loginTextures/white") as Texture2D;
        _black = Resources.Load("loginTextures/black") as Texture2D;
        _check = Resources.Load("loginTextures/rememberMe_check") as Texture2D;
        _uncheck = Resources.Load("loginTextures/rememberMe_uncheck") as Texture2D;
        _logo = Resources.Load("loginTextures/logo") as Texture2D;
        _spinner = Resources.Load("loginTextures/spinner") as Texture2D;

        label.normal.textColor = Color.white;
        label.padding.left = 20;
        label.fontSize = Mathf.RoundToInt(14 * screenPixelRatio);
        label.alignment = TextAnchor.MiddleLeft;

        // Font sizes scale with screenPixelRatio; with a ratio of 2.92, labels get 14 × 2.92 ≈ 41
        // points.
        rememberMe.padding.left = Mathf.RoundToInt(screenPixelRatio * 30);
        rememberMe.alignment = TextAnchor.MiddleLeft;
        rememberMe.alignment = TextAnchor.MiddleLeft;
        rememberMe.fontSize = Mathf.RoundToInt(12 * screenPixelRatio);

        input.padding.left = 10;
        input.normal.background = Resources.Load("loginTextures/input") as Texture2D;
        input.alignment = TextAnchor.MiddleLeft;
        input.fontSize = Mathf.RoundToInt(14 * screenPixelRatio);

        enter.normal.textColor = enter.hover.textColor = enter.active.textColor = Color.white;
        enter.normal.background = Resources.Load("loginTextures/login") as Texture2D;
        enter.hover.background = enter.active.background = Resources.Load("loginTextures/loginHover") as Texture2D;
        enter.alignment = TextAnchor.MiddleCenter;
        enter.fontSize = Mathf.RoundToInt(12 * screenPixelRatio);

        error.normal.textColor = Color.black;
        error.fontSize = Mathf.RoundToInt(12 * screenPixelRatio);
        error.alignment = TextAnchor.MiddleCenter;

        popupTitle.normal.textColor = Color.black;
        popupTitle.fontSize = Mathf.RoundToInt(14 * screenPixelRatio);
        popupTitle.alignment = TextAnchor.MiddleCenter;

        popupContent.normal.textColor = Color.black;
        popupContent.fontSize = Mathf.RoundToInt(14 * screenPixelRatio);
        popupContent.alignment = TextAnchor.UpperLeft;
        popupContent.wordWrap = true;

        // Fills email, password and the checkbox from stored preferences before the session check
        // below, which may skip the form entirely.
        setupLogin();

        // "ticks" holds DateTime.Now.Ticks as text, written by login after access is granted.
        if (PlayerPrefs.HasKey("ticks") )
        {
            // Elapsed whole days since that login; TimeSpan.Days drops the partial day, so 27 days
            // and 23 hours counts as 27.
            DateTime sessionStart = new DateTime(long.Parse(PlayerPrefs.GetString("ticks")));
            TimeSpan timer = DateTime.Now - sessionStart;

            if (timer.Days < loginDays)
            {
                // With the defaults, days 0 to 27 pass straight through to the app.
                if (timer.Days < loginDays - recal)
                {
                    accessGranted();
                }
                else
                {
                    // Days 28 and 29 show the relogin popup; its LATER button still grants access,
                    // while YES leaves the user on the login form.
                    showPopup();
                }
            }
            else
            {
                // The session has expired, so the timestamp is removed and the next launch skips
                // this check until a new login stores one.
                PlayerPrefs.DeleteKey("ticks");
                loggedIn = false;
            }
        }
        // Checks connectivity in the background so CONTINUE knows whether to log in at once or to
        // ping first.
        if (!loggedIn && !granted)
        {
            StartCoroutine(ping());
        }
    }

    /// <summary>
    /// Immediate-mode drawing: every control is recreated and read on every GUI event, so text
    /// fields write back into the user fields on each pass and a button returns true only on the
    /// event that clicks it.
    /// </summary>
    void OnGUI()
    {
        // Background
        GUI.color = Color.white;
        // Full-screen white background drawn first so everything after it is painted on top.
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), _white);

        // Logo
        GUI.color = Color.white;
        // Centres the logo horizontally at 5% of screen height, sized by baseScreenPixelRatio so
        // its size ignores DPI.
        GUI.DrawTexture(new Rect(0.5f * Screen.width - Mathf.RoundToInt(_logo.width * baseScreenPixelRatio) / 2, 0.05f * Screen.height, Mathf.RoundToInt(_logo.width * baseScreenPixelRatio), Mathf.RoundToInt(_logo.height * baseScreenPixelRatio)), _logo, ScaleMode.ScaleToFit);

        // _displayed is the current row index; row i starts at r.y + i × (h + marge), so every row
        // sits one row height plus a gap below the last.
        int displayedField = 0;
        int _displayed = displayedField;

        // height is the label column width and total the input column width, both taken from
        // screen width; h and t are row and input heights taken from screen height, all scaled by
        // sizeMultiplicator.
        float height = 0.2f * Screen.width * sizeMultiplicator;
        float h = 0.04f * Screen.height * sizeMultiplicator;
        float total = 0.25f * Screen.width * sizeMultiplicator;
        float t = 0.04f * Screen.height * sizeMultiplicator;

        // Vertical gap between rows, 0.5% of screen height.
        float marge = 0.005f * Screen.height * sizeMultiplicator;
        r = new Rect();

        // While the popup is shown the form is not drawn, so its fields cannot be edited until the
        // popup closes.
        if (popup)
        {
            string title = "";
            string content = "";
            string yes = "";
            string no = "";
            
            switch (state)
            {
                case STATE.LOGIN:

                    displayedField = 2;
                    // Same form rectangle as the non-popup branch, so the popup is placed relative
                    // to where the form would be.
                    r = new Rect(Screen.width / 2 - (height + total) / 2, Screen.height * 0.3f, (height + total), Screen.height * 0.04f * (displayedField));

                    yes = "YES";
                    no = "LATER";
                    content = reloginString;
                    title = reloginTitle;
                    break;

                case STATE.SIGNUP:

                    displayedField = 7;
                    r = new Rect(Screen.width / 2 - (height + total) / 2, Screen.height * 0.3f, (height + total), Screen.height * 0.04f * (displayedField));

                    yes = "YES";
                    no = "NO";
                    content = mentionsLegalesContent;
                    title = mentionsLegalesTitle;
                    break;
            }

            // The popup window is 25% wider than the form, centred over it, and shifted vertically
            // by offset for the slide animation.
            Rect innerWindow = new Rect(r.x - r.width * .125f, r.y + offset, 1.25f * r.width, Screen.height * 0.4f);
            // Measures the wrapped text height at 80% of the window width, so the scroll view's
            // content area matches the real text length.
            float height1 = popupContent.CalcHeight(new GUIContent(content), innerWindow.width * 0.8f);
            Rect position = new Rect(innerWindow.x + 0.1f * innerWindow.width, r.y + offset + innerWindow.height * 0.2f, innerWindow.width * 0.8f, height1);
            // Visible scroll area at 85% of the window width and 75% of the form height; text
            // taller than that scrolls.
            Rect draw = new Rect(innerWindow.x + 0.1f * innerWindow.width, r.y + offset + innerWindow.height * 0.2f, innerWindow.width * 0.85f, r.height * 0.75f);

            GUI.DrawTexture(new Rect(innerWindow.x - mentionsBorder, innerWindow.y - mentionsBorder, innerWindow.width + 2 * mentionsBorder, innerWindow.height + 2 * mentionsBorder), _black);
            GUI.DrawTexture(new Rect(innerWindow.x , innerWindow.y , innerWindow.width , innerWindow.height), _white);
            GUI.Label(new Rect(innerWindow.x+innerWindow.width/2-innerWindow.width*0.4f, r.y + offset + r.height * 0.1f, innerWindow.width * 0.8f, t), title, popupTitle);

            // BeginScrollView uses draw as the visible area and position as the content size, then
            // returns the new scroll offset.
            scrollMentions = GUI.BeginScrollView(draw, scrollMentions, position);
            GUI.Label(position, content, popupContent);
                
            GUI.EndScrollView();

            // Left button, labelled LATER or NO.
            if (GUI.Button(new Rect(innerWindow.x + innerWindow.width / 2 -.2f*innerWindow.width - 0.125f * r.width, innerWindow.y + innerWindow.height -2*t, .25f*r.width, t), no, enter))
            {
                switch (state)
                {
                    // LATER in the relogin popup keeps the current session and enters the app.
                    case STATE.LOGIN:
                        hidePopup();
                        accessGranted();
                        break;

                    // Refusing the terms quits the application; Application.Quit has no effect in
                    // the editor.
                    case STATE.SIGNUP:
                        hidePopup();
                        Application.Quit();
                        break;
                }
            }

            // Right button, labelled YES.
            if (GUI.Button(new Rect(innerWindow.x + innerWindow.width / 2 +.2f*innerWindow.width - 0.125f * r.width, innerWindow.y + innerWindow.height - 2 * t, .25f * r.width, t), yes, enter))
            {
                switch (state)
                {
                    // YES to relogin only closes the popup, leaving the login form so the user can
                    // sign in again and save a new session timestamp.
                    case STATE.LOGIN:
                        hidePopup();
                        break;

                    // Accepting the terms starts the actual registration.
                    case STATE.SIGNUP:
                        hidePopup();
                        _error = registeringString;
                        StartCoroutine(signup());
                        break;
                }
            }
        }
        else
        {
            switch (state)
            {
                case STATE.LOGIN:

                    displayedField = 2;
                    // Two rows tall: email and password.
                    r = new Rect(Screen.width / 2 - (height + total) / 2, Screen.height * 0.3f, (height + total), Screen.height * 0.04f * (displayedField));

                    // Each row draws a black label cell, the label over it, then the input to the
                    // right after a gap of marge.
                    GUI.DrawTexture(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), _black);
                    GUI.Label(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), "EMAIL", label);

                    // Control names let later code tell which field has keyboard focus.
                    GUI.SetNextControlName("mail");
                    userMail = GUI.TextField(new Rect(r.x + height + marge, r.y + h * _displayed + marge * _displayed, total, t), userMail, input);

                    _displayed++;
                    GUI.DrawTexture(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), _black);
                    GUI.Label(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), "PASSWORD", label);

                    GUI.SetNextControlName("password");
                    // Masks the input with '*'; "*"[0] is the char '*'.
                    userPassword = GUI.PasswordField(new Rect(r.x + height + marge, r.y + h * _displayed + marge * _displayed, total, t), userPassword, "*"[0], input);

                    _displayed++;

                    // On touch devices focus on a field opens the matching on-screen keyboard and
                    // mirrors its text into the field.
                    if (GUI.GetNameOfFocusedControl() == "mail")
                    {
                        manageTouchScreenKeyboard("mail");
                    }
                    if (GUI.GetNameOfFocusedControl() == "password")
                    {
                        manageTouchScreenKeyboard("password");
                    }

                    // The checkbox is a button whose background shows the state; its size is taken
                    // from that texture, scaled by screenPixelRatio.
                    if (_rememberMe)
                    {
                        rememberMe.normal.background = _check;
                    }
                    else
                    {                       
                        rememberMe.normal.background = _uncheck;
                    }
                    // Each click toggles the flag; it is saved only when a login succeeds.
                    if( GUI.Button(new Rect(r.x + height, r.y + h * _displayed + Mathf.RoundToInt(screenPixelRatio*marge) * _displayed, Mathf.RoundToInt(screenPixelRatio * rememberMe.normal.background.width), Mathf.RoundToInt(screenPixelRatio*rememberMe.normal.background.height)), "REMEMBER ME", rememberMe))
                    {
                        _rememberMe = !_rememberMe;
                    }

                    // Disables CONTINUE while a request is in flight.
                    GUI.enabled = !WWWCall.isRequesting();
                    if (GUI.Button(new Rect(r.x + .75f * r.width + marge, r.y + h * _displayed + marge * _displayed, .25f * r.width, t), "CONTINUE", enter))
                    {
                        if (GUI.GetNameOfFocusedControl() == "mail")
                        {
                            kbMail.active = false;
                        }
                        if (GUI.GetNameOfFocusedControl() == "password")
                        {
                            kbDefault.active = false;

                        }
                        // The email is not trimmed here, unlike on the sign-up form.
                        userPassword = userPassword.Trim();
                        _error = "";

                        // hasConnection comes from the last ping; without it a ping runs first
                        // with next and signin set, and login follows only if the ping succeeds.
                        if (WWWCall.hasConnection)
                        {
                            _error = logingInString;
                            StartCoroutine(login());
                        }
                        else
                        {
                            _error = verifyingConnectionString;
                            StartCoroutine(ping(next: true, signin: true));
                        }

                    }
                    GUI.enabled = !popup;

                    // Switches to the sign-up form and clears every field, including the email and
                    // password filled in by REMEMBER ME.
                    if (GUI.Button(new Rect(0.25f * Screen.width, 0.6f * Screen.height, 0.5f * Screen.width, t), "You do not have an account for this app yet? Please create one by clicking here", error))
                    {
                        state = STATE.SIGNUP;
                        _error = "";

                        userSociety = "";
                        userWebsite = "";
                        userFirstName = "";
                        userLastName = "";
                        userFunction = "";
                        userMail = "";
                        userPhone = "";
                        npiNumber = "";
                        userPassword = "";
                    }
                    GUI.enabled = false;

                    break;

                case STATE.SIGNUP:

                    displayedField = 7;
                    // Seven rows for the first row-height calculation; the NPI row, when shown,
                    // adds one more row below.
                    r = new Rect(Screen.width / 2 - (height + total) / 2, Screen.height * 0.3f, (height + total), Screen.height * 0.04f * (displayedField));

                    GUI.DrawTexture(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), _black);
                    GUI.Label(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), "FIRST NAME*", label);
                    userFirstName = GUI.TextField(new Rect(r.x + height + marge, r.y + h * _displayed + marge * _displayed, total, t), userFirstName, input);

                    _displayed++;
                    GUI.DrawTexture(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), _black);
                    GUI.Label(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), "LAST NAME*", label);
                    userLastName = GUI.TextField(new Rect(r.x + height + marge, r.y + h * _displayed + marge * _displayed, total, t), userLastName, input);

                    _displayed++;
                    GUI.DrawTexture(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), _black);
                    GUI.Label(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), "COMPANY/AFFILIATION", label);
                    userSociety = GUI.TextField(new Rect(r.x + height + marge, r.y + h * _displayed + marge * _displayed, total, t), userSociety, input);

                    _displayed++;
                    GUI.DrawTexture(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), _black);
                    GUI.Label(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), "JOB TITLE", label);
                    userFunction = GUI.TextField(new Rect(r.x + height + marge, r.y + h * _displayed + marge * _displayed, total, t), userFunction, input);
                
                    _displayed++;
                    GUI.DrawTexture(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), _black);
                    GUI.Label(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), "WEBSITE", label);
                    userWebsite = GUI.TextField(new Rect(r.x + height + marge, r.y + h * _displayed + marge * _displayed, total, t), userWebsite, input);

                    _displayed++;
                    GUI.DrawTexture(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), _black);
                    GUI.Label(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), "EMAIL*", label);
                    userMail = GUI.TextField(new Rect(r.x + height + marge, r.y + h * _displayed + marge * _displayed, total, t), userMail, input);
                    
                    _displayed++;
                    GUI.DrawTexture(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), _black);
                    GUI.Label(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), "PHONE NUMBER", label);
                    userPhone = GUI.TextField(new Rect(r.x + height + marge, r.y + h * _displayed + marge * _displayed, total, t), userPhone, input);
                    // Removes every character other than digits and spaces on each pass, so "+1
                    // (555)" becomes "1 555".
                    userPhone = Regex.Replace(userPhone, "[^0-9 ]", "");

                    _displayed++;

                    // Optional NPI row; if it is hidden the password row moves up one place.
                    if (showNpiField)
                    {
                        GUI.DrawTexture(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), _black);
                        GUI.Label(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), "NPI NUMBER", label);
                        // The TextField limits the text to 10 characters, and the regex below then
                        // keeps only digits and spaces.
                        npiNumber = GUI.TextField(new Rect(r.x + height + marge, r.y + h * _displayed + marge * _displayed, total, t), npiNumber, 10, input);
                        npiNumber = Regex.Replace(npiNumber, "[^0-9 ]", "");

                        _displayed++;
                    }
                    
                    GUI.DrawTexture(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), _black);
                    GUI.Label(new Rect(r.x, r.y + h * _displayed + marge * _displayed, height, h), "PASSWORD*", label);
                    userPassword = GUI.PasswordField(new Rect(r.x + height + marge, r.y + h * _displayed + marge * _displayed, total, t), userPassword, "*"[0], input);

                    _displayed++;
                    // Disabled during a request or while the popup is up.
                    GUI.enabled = !WWWCall.isRequesting() && !popup;
                    if (GUI.Button(new Rect(r.x + .75f * r.width + marge, r.y + h * _displayed + marge * _displayed, .25f * r.width, t), "SIGN UP", enter))
                    {

                        // Trimmed before the checks in showPopup and signup, so a field of only
                        // spaces counts as empty.
                        userSociety = userSociety.Trim();
                        userWebsite = userWebsite.Trim();
                        userFirstName = userFirstName.Trim();
                        userLastName = userLastName.Trim();
                        userFunction = userFunction.Trim();
                        userMail = userMail.Trim();
                        userPhone = userPhone.Trim();
                        userPassword = userPassword.Trim();

                        _error = "";

                        // With a connection the terms popup is shown first, if enabled; showPopup
                        // checks the required fields and email format before opening it.
                        if (WWWCall.hasConnection)
                        {
                            // When terms are off, signup runs at once and does its own field
                            // checks.
                            if (showTermsAndConditions)
                            {
                                showPopup();                            
                            }
                            else
                            {
                                _error = registeringString;
                                StartCoroutine(signup());
                            }                            
                        }
                        else
                        {
                          // Unknown connectivity: ping with next true and signin false starts
                          // signup once the ping succeeds, so the terms popup is not shown on that
                          // path.
                          _error = verifyingConnectionString;
  
                            StartCoroutine(ping(next: true));
                        }

                    }

                    // Returns to the login form without clearing the sign-up fields.
                    if (GUI.Button(new Rect(r.x, r.y + h * _displayed + marge * _displayed, .25f * r.width, t), "BACK", enter))
                    {
                        state = STATE.LOGIN;
                        _error = "";
                    }

                    break;
            }
        }

        GUI.enabled = true;

        // Status or error message, drawn in every state including while the popup is shown.
        GUI.Label(new Rect(Screen.width / 4, Screen.height * 0.75f, Screen.width / 2, Screen.height * 0.05f), _error, error);
        // The spinner shows while WWWCall reports a request or while loggedIn is set.
        if (WWWCall._isRequesting || loggedIn)
        {
            Vector2 rotPivot = new Vector2(Screen.width / 2, Screen.height * 0.9f + _spinner.height / 2);
            // Rotates the GUI matrix around the spinner centre, then rotates back so later drawing
            // is not rotated.
            GUIUtility.RotateAroundPivot(rotAngle, rotPivot);
            GUI.DrawTexture(new Rect(rotPivot.x - _spinner.width / 2, rotPivot.y - _spinner.height / 2, _spinner.width, _spinner.height), _spinner, ScaleMode.ScaleToFit);
            GUIUtility.RotateAroundPivot(-rotAngle, rotPivot);

            // Advances 2 degrees per OnGUI pass, so spin speed depends on frame rate and on how
            // many GUI events arrive per frame.
            rotAngle+= 2f;
        }


        GUI.enabled = true;
    }


    /// <summary>
    /// Runs once per frame, separately from OnGUI, and drives request timeouts and the popup
    /// animation.
    /// </summary>
    void Update()
    {
        WWWCall.manageTimeOut();

        if( animPopup)
        {
            manageAnimPopup();
        }
    }

    /// <summary>
    /// Eases offset toward its target by 10 × deltaTime of the remaining distance each frame, so
    /// the motion slows as it gets close.
    /// </summary>
    void manageAnimPopup()
    {
        if( open)
        {
            // Opening: slides down to the resting place at offset 0.
            offset = Mathf.Lerp(offset, 0, Time.deltaTime * 10);
        }
        else
        {
            // Closing: slides up to 1.5 form heights above the form's top edge, which is off
            // screen.
            offset = Mathf.Lerp(offset, -r.y-r.height*1.5f, Time.deltaTime * 10);
        
            // Lerp only approaches its target, so the popup is cleared once it passes 1.45 form
            // heights, just short of the target.
            if(offset <= -r.y-r.height*1.45f)
            {
                popup = false;
            }
        }            
    }

    /// <summary>
    /// Opens the popup for the current state; in SIGNUP state it opens only when the required
    /// fields are filled and the email passes WWWCall.emailIsValid, otherwise it only sets an
    /// error.
    /// </summary>
    void showPopup()
    {
        switch( state )
        {
            case STATE.LOGIN:

                popup = true;
                open = true;
                // Starts the popup above the screen so it slides in. When called from Init, r is
                // still an empty Rect, so the offset starts at 0 and the popup appears in place.
                offset = -r.y - r.height * 1.5f;
                animPopup = true;
                scrollMentions = Vector2.zero;
                break; 

            case STATE.SIGNUP:

                // Same checks that signup repeats, so the terms popup only shows for input that
                // would be submitted.
                if (userFirstName != "" && userLastName != "" && userMail != "" && userPassword != "")
                {
                    if (WWWCall.emailIsValid(userMail))
                    {
                        popup = true;
                        open = true;
                        offset = -r.y - r.height * 1.5f;
                        animPopup = true;
                        scrollMentions = Vector2.zero;
                    }
                    else
                    {
                        _error = emailNotValidString;
                    }
                }
                else
                {
                    _error = fillAllFieldsString;
                }
                break;
        }
    }

    /// <summary>
    /// Starts the slide-out from the resting place; popup stays true, so the popup remains drawn,
    /// until manageAnimPopup clears it.
    /// </summary>
    void hidePopup()
    {
        offset = 0;
        animPopup = true;
        open = false;
    }

    /// <summary>
    /// Called on every OnGUI pass while a field has focus. It opens a keyboard only when none is
    /// open or the field's own keyboard is null, and it nulls the other field's keyboard so moving
    /// focus between fields opens a new one.
    /// </summary>
    void manageTouchScreenKeyboard(string type)
    {
        switch( type)
        {
            case "mail":

                // The email keyboard opens with autocorrection off and the current userMail as its
                // starting text.
                if (!keyboardIsOpen || kbMail == null)
                    {
                kbMail = TouchScreenKeyboard.Open(userMail, TouchScreenKeyboardType.EmailAddress, false);
                kbDefault = null;
                        keyboardIsOpen = true;
                    }
                    // When the user finishes, the final text is copied, the open flag cleared and
                    // focus removed, so the focus checks in OnGUI stop calling this method.
                    if (kbMail.done)
                    {
                        userMail = kbMail.text;
                        keyboardIsOpen = false;
                        tempString = "";
                GUI.FocusControl("");
                    }
                    else
                    {
            // While typing, the field follows the keyboard text on each pass.
            userMail = kbMail.text;
                    }
                break;

            case "password":

                // Same flow as the email case, for the password field.
                if (!keyboardIsOpen || kbDefault == null)
                    {
                // Arguments: no autocorrection, single line, secure entry so the typed characters
                // are hidden.
                kbDefault = TouchScreenKeyboard.Open(userPassword, TouchScreenKeyboardType.Default, false, false, true);
                kbMail = null;
                        keyboardIsOpen = true;
                    }
                    if (kbDefault.done)
                    {
                        userPassword = kbDefault.text;
                        keyboardIsOpen = false;
                        tempString = "";
                GUI.FocusControl("");
                    }
                    else
                    {
            userPassword = kbDefault.text;
                    }
                break;
        }
    }
    
    /// <summary>
    /// Restores the checkbox state, email and password from preferences; the presence of
    /// "rememberMeID" decides the checkbox.
    /// </summary>
    void setupLogin()
    {
        if (PlayerPrefs.HasKey("rememberMeID"))
        {
            _rememberMe = true;
            userMail = PlayerPrefs.GetString("rememberMeID");
            userPassword = PlayerPrefs.GetString("rememberMeMDP");
        }
        else
        {
            _rememberMe = false;
        }
    }

    /// <summary>
    /// Called only after a successful login; writes both keys when the box is checked or deletes
    /// both when it is not, so setupLogin finds both or neither.
    /// </summary>
    void SeSouvenir()
    {
        if (_rememberMe)
        {
            PlayerPrefs.SetString("rememberMeID", userMail);
            PlayerPrefs.SetString("rememberMeMDP", userPassword);
        }
        else
        {
            PlayerPrefs.DeleteKey("rememberMeID");
            PlayerPrefs.DeleteKey("rememberMeMDP");
        }
    }

    /// <summary>
    /// Sends email, clientId and password to login.php and reads the reply as a table. Access needs
    /// a non-empty table, user_password_valid equal to 1 and user_active equal to 1 or 2; each
    /// failure sets its own message.
    /// </summary>
    IEnumerator login()
    {
        string response = "";
        // Fields go into the shared WWWCall.data payload before the call that sends it.
        WWWCall.data.Add("email", userMail);
        WWWCall.data.Add("clientId", clientId);
        WWWCall.data.Add("password", userPassword);
        // Waits for the request to finish; the callback stores the reply text in response.
        yield return StartCoroutine(WWWCall.asynchronousCallFullURL(baseUrl+scriptFolder+"login.php", delegate (string value) { response = value; }));

        // The reply replaces the "login" table in dbb, and the checks below read only its first
        // row.
        dbb.addTable("login", Table.LoadFromText(response),false);

        // No row means no account matched, which is shown as a wrong email.
        if (!dbb.getTable("login").isEmpty())
        {
            if(dbb.getTable("login").getFirstOccurrence().getFieldint("user_password_valid") == 1)
            {
                int active = dbb.getTable("login").getFirstOccurrence().getFieldint("user_active");
                if ( active == 1 || active == 2)
                {
                    SeSouvenir();

                    _error = loggedInString;
                    // Shows "Logged in..." for one second before saving the session and leaving
                    // the screen.
                    yield return new WaitForSeconds(1f);
                    // Starts the login period that Init measures on the next launch.
                    PlayerPrefs.SetString("ticks",DateTime.Now.Ticks.ToString());
                    accessGranted();
                }
                else
                {
                    _error = noAccesString;
                }
            }
            else
            {
                _error = wrongPasswordString;
            }
        }
        else
        {
            _error = wrongEmailString;
        }
    }

    /// <summary>
    /// Checks the required fields and email format again, since it can be started from ping or from
    /// the terms popup as well as from the SIGN UP button; on success it posts the form to
    /// signup.php and shows the result.
    /// </summary>
    IEnumerator signup()
    {
        if ( userFirstName != "" && userLastName != "" && userMail != "" && userPassword != "")
        {
            if (WWWCall.emailIsValid(userMail))
            {
                string response = "";
                // Empty optional fields are sent as "N/A"; the change stays in the fields
                // themselves.
                if (userSociety == "")
                {
                    userSociety = "N/A";
                }
                if (userWebsite == "")
                {
                    userWebsite = "N/A";
                }
                if (userFunction == "")
                {
                    userFunction = "N/A";
                }
                if (userPhone == "")
                {
                    userPhone = "N/A";
                }
                if (npiNumber == "")
                {
                    npiNumber = "N/A";
                }
                // The client id goes under the key "client" here, but under "clientId" in login.
                WWWCall.data.Add("firstName", userFirstName);
                WWWCall.data.Add("lastName", userLastName);
                WWWCall.data.Add("company", userSociety);
                WWWCall.data.Add("function", userFunction);
                WWWCall.data.Add("website", userWebsite);
                WWWCall.data.Add("phone", userPhone);
                WWWCall.data.Add("npi", npiNumber);
                WWWCall.data.Add("email", userMail);
                WWWCall.data.Add("password", userPassword);
                WWWCall.data.Add("client", clientId);
                // The callback stores the reply text in response once the request ends.
                yield return StartCoroutine(WWWCall.asynchronousCallFullURL(baseUrl + scriptFolder + "signup.php", delegate (string value) { response = value; }));
                // The reply is matched on exact text: "noAdmin", "already" and "mailed" each have
                // their own message, and any other reply, including an empty one, shows the
                // email-error text.
                if (response == "noAdmin")
                {
                    _error = noAdminError;
                }
                else
                {
                    if (response == "already")
                    {
                        _error = alreadyRegisteredString;
                    }
                    else if (response == "mailed")
                    {
                        _error = emailSentString;
                    }
                    else
                    {
                        _error = emailErrorString;
                    }
                }
                // Keeps the result visible for 3 seconds, then clears it and returns to the login
                // form, whatever the reply was.
                yield return new WaitForSeconds(3f);
                _error = "";
                state = STATE.LOGIN;
            }
            else
            {
                _error = emailNotValidString;
            }
        }
        else
        {
            _error = fillAllFieldsString;
        }
    }


    /// <summary>
    /// Asks ping.php and counts the connection as up only if the reply is exactly "pong". When next
    /// is set it then starts login (signin true) or signup (signin false) if connected; otherwise
    /// it only sets a message.
    /// </summary>
    public IEnumerator ping( bool next = false, bool signin = false )
    {
        string pingResponse = "";
        // Uses WWWCall.asynchronousCall with a script name, not the full-URL call used by login
        // and signup.
        yield return StartCoroutine(WWWCall.asynchronousCall("ping.php", delegate (string value) { pingResponse = value; }));

        // Stores the result in the static WWWCall.hasConnection, which OnGUI checks when CONTINUE
        // or SIGN UP is pressed.
        if( pingResponse == "pong")
        {
            WWWCall.hasConnection = true;
        }
        else
        {
            WWWCall.hasConnection = false;
        }

        if( !WWWCall.hasConnection )
        {
            _error = noConnectionString;
        }

        // Only the CONTINUE and SIGN UP paths pass next; the call from Init just records
        // connectivity.
        if( next )
        {
            if(WWWCall.hasConnection)
            {
                if(signin)
                {
                    StartCoroutine(login());
                }
                else
                {
                    StartCoroutine(signup());
                }
            }
            else
            {
                // With no connection, the message depends on whether remembered credentials exist;
                // no login is attempted in either case.
                if( PlayerPrefs.HasKey("rememberMeID"))
                {
                    _error = offlineLoginString;
                }
                else
                {
                    if(!PlayerPrefs.HasKey("rememberMeID"))
                    {
                        _error = rememberMeString;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Static so code outside this instance can put a message in the status line.
    /// </summary>
    public static void setError(string s)
    {
        _error = s;
    }

    /// <summary>
    /// Marks access as granted, switches the app to the "Intro" page through Main.Instance, then
    /// removes this component so its OnGUI and Update stop running.
    /// </summary>
    public void accessGranted()
    {
        granted = true;
        Debug.Log("Acces granted");
        Main.Instance.goToPage("Intro");
        // Destroy(this) removes only this component, not its GameObject, and takes effect at the
        // end of the current frame.
        Destroy(this);
    }
}
