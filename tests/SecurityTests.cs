/*
 * Runs sign in and sign up against the local server that World starts, through SecurityView's
 * fields and once through Login's IMGUI form. The checks cover the info message, Vars.state, the
 * PlayerPrefs keys ticks, rememberMeID and rememberMeMDP, and the server's users.json. The stored
 * ticks value is the time of the last login; its age decides at startup whether the app skips to
 * Intro, asks with a popup, or deletes the value and shows the login form.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J2 sign in and J3 sign up, on SecurityView and once on Login's IMGUI form, against the local server.</summary>
public class SecurityTests
{
    static string info() => World.Get<Text>("Security/txt_info").text;
    static SecurityView view() => World.Get<SecurityView>("Canvas/Security");

    static void signIn(World w, string email, string password)
    {
        w.Do("type login/input_email " + email, "type login/input_password " + password, "click login/btn_login");
        // Waits until the info text has left both in-progress messages, so callers see the final
        // outcome.
        w.Until(() => info() != "Verifying internet connexion..." && info() != "Logging in...");
    }

    [Fact]
    public void RightPasswordOfAnActiveUserSignsIn()
    {
        using var w = new World().Start();

        w.Do("type login/input_email active@example.com", "type login/input_password secret", "click login/btn_login");
        w.Until(() => info() == "Logged in...");
        w.Until(() => Vars.state == "Intro");

        // ticks holds the login time, here less than one minute old.
        Assert.True(DateTime.Now.Ticks - long.Parse(PlayerPrefs.GetString("ticks")) < TimeSpan.FromMinutes(1).Ticks);
        Fields answer = SecurityView.dbb.getTable("login").getFirstOccurrence().getFields();
        // The login answer kept in SecurityView.dbb carries neither the salt nor the password.
        Assert.False(answer.ContainsKey("user_salt") || answer.ContainsKey("user_password"));
    }

    [Theory]
    [InlineData("active@example.com", "wrong", "Wrong password.")]
    [InlineData("nobody@example.com", "secret", "Wrong email.")]
    [InlineData("inactive@example.com", "secret", "You don't have access to this application.")]
    public void RefusedSignInsSayWhyAndStay(string email, string password, string message)
    {
        using var w = new World().Start();
        // Waiting for the connection check keeps the sign-in from taking the offline path.
        w.Until(() => WWWCall.hasConnection);

        signIn(w, email, password);

        Assert.Equal(message, info());
        Assert.Equal("Security", Vars.state);
        // A refused sign-in stores no login time.
        Assert.False(PlayerPrefs.HasKey("ticks"));
    }

    [Fact]
    public void RememberMeBringsBothFieldsBackAndOffForgetsThem()
    {
        using var w = new World().Start();
        w.Do("toggle login/toggle_remember on");
        signIn(w, "active@example.com", "secret");
        w.Until(() => Vars.state == "Intro");
        // ticks is removed so that the restart lands on the login form instead of skipping to
        // Intro.
        PlayerPrefs.DeleteKey("ticks");

        w.Restart();
        Assert.Equal("active@example.com", World.Get<InputField>("login/input_email").text);
        Assert.Equal("secret", World.Get<InputField>("login/input_password").text);
        Assert.True(World.Get<Toggle>("login/toggle_remember").isOn);

        w.Do("toggle login/toggle_remember off");
        signIn(w, "active@example.com", "secret");
        w.Until(() => Vars.state == "Intro");
        // Signing in with the toggle off removes both remembered fields.
        Assert.False(PlayerPrefs.HasKey("rememberMeID") || PlayerPrefs.HasKey("rememberMeMDP"));
    }

    [Fact]
    public void StoredLoginTimeSkipsAsksAgainOrIsForgotten()
    {
        using var w = new World();
        // A login 1 day old skips straight to Intro.
        PlayerPrefs.SetString("ticks", DateTime.Now.AddDays(-1).Ticks.ToString());
        w.Restart();
        Assert.Equal("Intro", Vars.state);

        // At 29 days, the popup asks: yes stays on Security to sign in, and no goes on to Intro.
        PlayerPrefs.SetString("ticks", DateTime.Now.AddDays(-29).Ticks.ToString());
        w.Restart();
        Assert.Equal("Security", Vars.state);
        Assert.True(World.Find("Security/popup/login").activeSelf);
        w.Do("click popup/btn_yes");
        Assert.Equal("Security", Vars.state);
        // The popup is shown again with showPopup before the other answer is tried.
        view().showPopup();
        w.Do("click popup/btn_no");
        Assert.Equal("Intro", Vars.state);

        // At 31 days, the stored time is deleted and no popup shows.
        PlayerPrefs.SetString("ticks", DateTime.Now.AddDays(-31).Ticks.ToString());
        w.Restart();
        Assert.Equal("Security", Vars.state);
        Assert.False(PlayerPrefs.HasKey("ticks"));
        Assert.False(World.Find("Security/popup")?.activeSelf ?? false);
    }

    [Fact]
    public void WithNoServerTheNoConnectionAndRememberMeMessagesShow()
    {
        using var w = new World(serve: false).Start();
        w.Until(() => info() != "");
        Assert.Equal("No internet connexion detected.", info());

        signIn(w, "active@example.com", "secret");

        // Offline sign-in works only with credentials remembered from the last login; without
        // them, this message is shown.
        Assert.Equal("You need to have checked 'Remember me' the last time you logged in for an 'offline' session", info());
    }

    [Fact]
    public void AServerThatNeverAnswersTimesOutToTheNoConnectionMessage()
    {
        using var w = new World(serve: false);
        var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, int.Parse(w.url.Split(':')[2]));
        silent.Start();
        try
        {
            w.Start();
            // After 5 s the request is still pending and nothing is shown; the timeout message
            // arrives within a further 10 s, and the request is then closed.
            w.Run(5);
            Assert.True(WWWCall.isRequesting());
            Assert.Equal("", info());

            w.Until(() => info() == "No internet connexion detected.", 10);
            Assert.False(WWWCall.isRequesting());
        }
        finally { silent.Stop(); }
    }

    static void fillSignup(World w, string first, string email, string password = "pw")
    {
        // Opens sign-up from the login form and fills the four fields; the last name is always
        // Lee.
        w.Do("click login/btn_signup", "type signup/input_firstName " + first, "type signup/input_lastName Lee",
            "type signup/input_email " + email, "type signup/input_password " + password);
    }

    [Fact]
    public void SignUpNeedsTheStarredFieldsAndAValidEmail()
    {
        using var w = new World().Start();
        w.Until(() => WWWCall.hasConnection);

        fillSignup(w, "", "ann@example.com");
        w.Do("click signup/btn_signup");
        Assert.Equal("You have to fill all the fields with an *.", info());

        w.Do("type signup/input_firstName Ann", "type signup/input_email ann(at)example", "click signup/btn_signup");
        Assert.Equal("The email you entered is not valid.", info());
    }

    [Fact]
    public void SignUpAnswersMailedAlreadyAndNoAdminThenTheLoginFormComesBack()
    {
        using var w = new World().Start();
        w.Until(() => WWWCall.hasConnection);

        fillSignup(w, "Ann", "ann@example.com");
        w.Do("click signup/btn_signup");
        w.Until(() => info().StartsWith("An email has been sent"));
        var users = JObject.Parse(File.ReadAllText(Path.Combine(w.data, "users.json")))["users"];
        // A new account is written to users.json with active set to 0, and afterwards the login
        // form replaces the sign-up form.
        Assert.Contains(users, u => (string)u["email"] == "ann@example.com" && (int)u["active"] == 0);
        w.Until(() => World.Find("Security/login") != null);
        Assert.Null(World.Find("Security/signup"));

        fillSignup(w, "Ann", "ann@example.com");
        w.Do("click signup/btn_signup");
        w.Until(() => info() == "A user is already registered with this email.");

        w.Run(3.5f);
        // Client 2 has no administrator on the server, so sign-up is refused with that message.
        view().clientId = 2;
        fillSignup(w, "Bob", "bob@example.com");
        w.Do("click signup/btn_signup");
        w.Until(() => info() == "There is no administrator for this client.");
    }

    [Fact]
    public void TermsComeFirstWhenAsked()
    {
        using var w = new World().Start();
        // With terms required, the sign-up click opens a popup first; yes continues the sign-up,
        // and no asks the engine to quit.
        view().showTermsAndConditions = true;
        w.Until(() => WWWCall.hasConnection);

        fillSignup(w, "Cy", "cy@example.com");
        w.Do("click signup/btn_signup");
        Assert.True(World.Find("Security/popup/signup").activeSelf);
        w.Do("click popup/btn_yes");
        w.Until(() => info().StartsWith("An email has been sent"));

        w.Run(3.5f);
        fillSignup(w, "Di", "di@example.com");
        w.Do("click signup/btn_signup", "click popup/btn_no");
        Assert.True(Engine.quitRequested);
    }

    [Fact]
    public void LoginsImguiFormSignsIn()
    {
        using var w = new World().Start(imguiLogin: true);
        w.Until(() => WWWCall.hasConnection);

        w.Do("gui-type EMAIL active@example.com", "gui-type PASSWORD secret", "gui-click CONTINUE");
        // GUI.labels collects the labels drawn by the IMGUI form.
        w.Until(() => GUI.labels.Contains("Logged in..."));
        w.Until(() => Vars.state == "Intro");

        Assert.True(PlayerPrefs.HasKey("ticks"));
    }

    [Fact]
    public void LoginsTouchKeyboardsOpenWithWhatTheFieldsHold()
    {
        using var w = new World();
        // The remembered email is stored before Start, so the IMGUI mail field opens already
        // filled.
        PlayerPrefs.SetString("rememberMeID", "active@example.com");
        w.Start(imguiLogin: true);
        w.Until(() => WWWCall.hasConnection);

        w.Do("gui-type PASSWORD secret");
        // Focusing each field in turn opens its touch keyboard with the field's current text, and
        // the test requires that nothing is logged as an error.
        GUI.FocusControl("mail");
        w.Frame();
        GUI.FocusControl("password");
        w.Frame();
        Assert.Empty(Debug.errors);
        w.Do("gui-click CONTINUE");
        w.Until(() => Vars.state == "Intro");
    }
}
