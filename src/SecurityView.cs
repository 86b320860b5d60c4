/*
 * Drives a Unity login and signup screen that talks to a remote PHP backend through WWWCall and
 * decides whether the user may enter the app. Init finds the UI objects under "Security", restores
 * remembered credentials, and uses a stored login timestamp to grant access at once, show a
 * re-login popup, or expire the stored session; otherwise it pings the server to learn whether a
 * connection exists. The button handlers prepareLogin and prepareSignup read the input fields,
 * then start the login or signup coroutine directly, or ping first and chain into it. All feedback
 * goes through the single txt_info text, and success ends in accessGranted, which sends Main to
 * the "Intro" page. While animPopup is set, Update fades and scales the popup each frame.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Networking;

public class SecurityView : MonoBehaviour {

		//-- Vars
		public bool showNpiField=false;
		public bool showTermsAndConditions=false;
		/// <summary>
		/// Set only by accessGranted; Init checks it so no ping is started after an automatic
		/// login.
		/// </summary>
		private bool granted;
		private Texture2D _check,_uncheck,_white,_black,_logo,_spinner;
		public GUIStyle input,label,error,enter,popupTitle,popupContent,rememberMe;

		//-- Animation vars
		private float rotAngle;
		/// <summary>
		/// open is the popup's target state (1 = visible, 0 = hidden), animPopup enables the
		/// per-frame easing in Update, and popup is what showPopup passes to SetActive on the popup
		/// container.
		/// </summary>
		private bool open=false,animPopup=false,popup=false;
		private float screenPixelRatio,baseScreenPixelRatio;

		//-- Prefabs
		private GameObject login_go,signup_go;
		private GameObject popup_login_go,popup_signup_go,popup_go;
		private Text txt_info;

		public string _baseUrl="https://security.loginservice.example";
		public string _scriptFolder="/";
		/// <summary>
		/// Static copies of the two inspector fields, filled in Init; login and signup build their
		/// request URLs from these as baseUrl + scriptFolder + script name.
		/// </summary>
		public static string baseUrl="",scriptFolder="";

		public int clientId = 1;

		/// <summary>
		/// With the defaults loginDays=30 and recal=2, a stored login from 0 to 27 days ago grants
		/// access directly, one from 28 or 29 days ago shows the re-login popup, and one from 30
		/// days or more is deleted.
		/// </summary>
		public int loginDays=30;
		public int recal=2;

		//-- States
		private string state="login";

		public static bool _isTimeOut = false;
		private static bool loggedIn = false;

		//-- DBB
		public static Database dbb = new Database();

		//-- Arrays
		private string userMail="",userPhone="",npiNumber="",userPassword="",userSociety="",userWebsite="",userFirstName="",userLastName="",userFunction="";
		private int mentionsBorder=1;

		//-- Size
		private float sizeMultiplicator=1f,maxSizeMultiplicator = 1.55f;

		//-- List
		public List<GameObject> deactivatedGameObjects = new List<GameObject>();
		private List<bool> deactivatedGameObjectInitialState = new List<bool>();


		//-- Strings
		public string logingInString="Logging in...";
		public string verifyingConnectionString="Verifying internet connexion...";
		public string registeringString="Registering...";
		public string loggedInString="Logged in...";
		public string offlineLoginString="Offline login...";
		public string noAccesString="You don't have access to this application.";
		public string wrongPasswordString="Wrong password.";
		public string wrongEmailString="Wrong email.";
		public string alreadyRegisteredString="A user is already registered with this email.";
		public string emailSentString="An email has been sent to the administrator. You will also receive an email as soon as your registration is validated.";
		public string emailErrorString="An error has occured when sending the email to the administrator. Please contact him for further information.";
		public string emailNotValidString="The email you entered is not valid.";
		public string fillAllFieldsString="You have to fill all the fields with an *.";
		public string noConnectionString="No internet connexion detected.";
		public string noAdminError="There is no administrator for this client.";
		public string rememberMeString="You need to have checked 'Remember me' the last time you logged in for an 'offline' session";
		public string mentionsLegalesTitle="Mentions Légales";
		public string mentionsLegalesContent="Lorem ipsum dolor sit amet, consectetur adipiscing elit. Donec nisi massa, mattis eu congue id, ornare molestie sapien. In ac ultricies metus, non faucibus neque. Mauris sit amet magna id orci pretium vestibulum. Curabitur sit amet massa vitae leo ultrices aliquam quis vel nisi. Maecenas convallis turpis ut nunc eleifend mollis. Class aptent taciti sociosqu ad litora torquent per conubia nostra, per inceptos himenaeos. Aenean vel pretium justo. Nullam eu leo massa. Maecenas congue eu metus vitae dignissim. Praesent sit amet mollis orci. In venenatis bibendum risus eget placerat.\n\nPellentesque in diam volutpat ante lobortis aliquet. Pellentesque sed est ut leo blandit ornare faucibus sed diam. Cras consequat, tellus at lobortis eleifend, justo tortor ornare dui, mollis imperdiet lacus lorem ac diam. Ut ut interdum lectus, vel suscipit leo. Curabitur non mattis felis. Integer iaculis rutrum massa, vitae condimentum velit euismod in. Duis imperdiet urna mi, nec laoreet felis porttitor nec. Cum sociis natoque penatibus et magnis dis parturient montes, nascetur ridiculus mus. Phasellus vitae magna felis. Lorem ipsum dolor sit amet, consectetur adipiscing elit. Donec at nisi ut magna consectetur volutpat vel at orci. Etiam condimentum, sem a ullamcorper viverra, felis enim gravida orci, ullamcorper molestie lectus arcu a arcu. Cras nec dui diam. Cras fermentum interdum lacus in luctus. Maecenas pellentesque urna massa, quis luctus velit iaculis ut.\n\nProin dapibus, ante vitae gravida pellentesque, quam tortor luctus ante, non porttitor ipsum odio id lectus. Duis eu elit vitae ante varius rhoncus. Aenean ac fermentum augue. Suspendisse potenti. Integer congue, eros at tincidunt cursus, purus felis condimentum mauris, at pulvinar nisl nunc volutpat tellus. Integer imperdiet elit nulla, ut lobortis nunc mollis vitae. Sed rhoncus sollicitudin dui, blandit auctor sapien placerat at. Suspendisse sapien nunc, aliquam ac massa eu, gravida dapibus sapien. Suspendisse nec justo pellentesque, placerat nunc eu, convallis sapien. Cum sociis natoque penatibus et magnis dis parturient montes, nascetur ridiculus mus. Ut bibendum, nibh vitae venenatis fringilla, tellus nulla pharetra elit, in adipiscing magna purus et lorem. In quis orci tellus.\n\nMauris adipiscing nisi dignissim quam sodales laoreet. Donec id consectetur tellus, eu mattis est. In hac habitasse platea dictumst. Duis luctus sapien sed accumsan molestie. Vestibulum consectetur elit ut dui cursus rutrum. Vestibulum ipsum libero, ornare sit amet auctor eget, ultrices a ipsum. Fusce at sapien eu dui lacinia placerat. Donec euismod accumsan felis non accumsan. In mattis enim in facilisis viverra. Vestibulum quis tortor nec leo pellentesque molestie. Ut sed iaculis lorem. Curabitur pellentesque dapibus enim, ut ornare augue laoreet id. Nulla sapien libero, rhoncus sed enim ac, fringilla consequat dolor. Maecenas gravida lacus libero, non egestas quam dignissim sed. Nam vel urna risus.\n\nUt quis elementum diam. Praesent blandit, turpis sed fringilla venenatis, tellus mi tincidunt arcu, sed ornare nibh nunc vel nisi. Vestibulum porttitor risus placerat, laoreet elit at, vestibulum arcu. Sed malesuada ligula eget leo condimentum dapibus. Morbi lobortis lorem nec lectus sagittis sodales vel sit amet erat. Mauris hendrerit justo ut sapien blandit egestas. Ut dui velit, elementum at auctor at, molestie sed mauris. Suspendisse enim justo, imperdiet in dignissim vel, bibendum eu ante. Curabitur ultrices facilisis iaculis. Suspendisse bibendum pretium urna a volutpat. Cras convallis, orci porttitor vulputate vehicula, libero mi porttitor nisl, a vehicula tellus ante a ipsum. Phasellus vitae metus quis massa molestie porttitor.";

		public string reloginTitle = "Session will expire soon.";
		public string reloginString = "Your login session is about to expire, please relog into the application before losing access.";

		//-- Methods
		void Awake () {
		}

		/// <summary>
		/// Must run before any other handler, because it fills the GameObject references they all
		/// use. GameObject.Find only returns active objects, so the popup children are looked up
		/// before they are deactivated below.
		/// </summary>
		void Init(){
			System.GC.Collect();      // Clean mdp's in memory
			Resources.UnloadUnusedAssets();

			//-- Get UI
			login_go					= GameObject.Find("Security/login");
			signup_go					= GameObject.Find("Security/signup");
			txt_info					= GameObject.Find("Security/txt_info").GetComponent<Text>();
			popup_login_go = 			GameObject.Find("Security/popup/login");
			popup_signup_go = 			GameObject.Find("Security/popup/signup");
			popup_go = 					GameObject.Find("Security/popup");
			// Starting at zero alpha and zero scale lets manageAnimPopup grow the popup from
			// nothing when it is first opened.
			popup_go.GetComponent<CanvasGroup>().alpha = 0;
			popup_go.GetComponent<RectTransform>().localScale = Vector3.zero;
			popup_login_go.SetActive(false);
			popup_signup_go.SetActive(false);
			popup_go.SetActive(false);
			// setState needs login_go and signup_go, so it is called only after the lookups above.
			setState("login");

			// The statics are copied before setupLogin and before any coroutine that reads them.
			baseUrl=_baseUrl;
			scriptFolder=_scriptFolder;

			setupLogin();


			//--- Login Cookie
			if(PlayerPrefs.HasKey("ticks")){
				// "ticks" holds DateTime.Now.Ticks as text, written by login on success; diff.Days
				// counts whole days only, so 27 days and 23 hours still counts as 27.
				DateTime lastConnection = new DateTime(long.Parse(PlayerPrefs.GetString("ticks")));
				TimeSpan diff = DateTime.Now-lastConnection;
				Debug.Log(diff.Days);
				if(diff.Days<loginDays){	// try auto connect
					// Inside the last recal days of the window the user is not let straight in:
					// the login popup offers to re-login now, or continue via popup_no.
					if(diff.Days<loginDays-recal){ // auto connect
						accessGranted();
					}else{ // ask for login
						showPopup();
					}
				}else{	// delete cookie
					// The stored session is too old, so the timestamp is removed and the user must
					// log in through the form.
					PlayerPrefs.DeleteKey("ticks");
					loggedIn=false;
				}
			}

			// Skipped after an automatic grant; a pending re-login popup still pings, because
			// granted is still false at that point.
			if(!loggedIn && !granted) {
				StartCoroutine(ping());
			}
		}
		void Update(){
			// Called every frame so WWWCall can check its pending requests for timeouts.
			WWWCall.manageTimeOut();
			if(animPopup) manageAnimPopup();
		}


		/// <summary>
		/// The "No" button. On the signup terms popup it quits the application. On the re-login
		/// popup it keeps the still-valid session and grants access.
		/// </summary>
		public void popup_no(){
			switch(state){
			case "signup":
				hidePopup();
				Application.Quit();
				break;
			case "login":
				hidePopup();
				accessGranted();
				break;
			}
		}
		/// <summary>
		/// The "Yes" button. On the signup popup it accepts and registers. On the login popup it
		/// only closes the popup, leaving the login form so the user can log in again.
		/// </summary>
		public void popup_yes(){
			switch(state){
			case "signup":
				hidePopup();
				setError(registeringString);
				StartCoroutine(signup());
				break;
			case "login":
				hidePopup();
				break;
			}
		}
		/// <summary>
		/// Only sets the animation target; the container stays active and fades and shrinks to zero
		/// through manageAnimPopup.
		/// </summary>
		private void hidePopup(){
			animPopup=true;
			open=false;
		}
		/// <summary>
		/// In the signup state the popup opens only after the same required-field and email checks
		/// that signup repeats; on failure just the error message is shown.
		/// </summary>
		public void showPopup(){
			switch(state){
			case "login":
				popup=true;
				open=true;
				animPopup=true;
				popup_signup_go.SetActive(false);
				popup_login_go.SetActive(true);

				break;
				case ("signup"):
				if(userFirstName!="" && userLastName!="" && userMail!="" && userPassword!=""){
					if(WWWCall.emailIsValid(userMail)){
						popup=true;
						open=true;
						animPopup=true;
						popup_signup_go.SetActive(true);
						popup_login_go.SetActive(false);
					}else setError(emailNotValidString);
				}else setError(fillAllFieldsString);
				break;
			}
			// popup is never set back to false here, so once shown the container stays active and
			// is hidden only by the animation.
			popup_go.SetActive(popup);
		}
		/// <summary>
		/// Eases alpha and scale a fraction Time.deltaTime * Vars.transitionSpeed of the remaining
		/// distance toward the target each frame, so the motion slows as it nears 0 or 1.
		/// </summary>
		private void manageAnimPopup(){
			float a=popup_go.GetComponent<CanvasGroup>().alpha;
			float s=popup_go.GetComponent<RectTransform>().localScale.y;

			popup_go.GetComponent<CanvasGroup>().alpha = Mathf.Lerp(a,open?1:0, Time.deltaTime  * Vars.transitionSpeed);
			// The current y scale is the source for both x and y, keeping the popup uniformly
			// scaled.
			popup_go.GetComponent<RectTransform>().localScale = new Vector3(Mathf.Lerp(s,open?1:0, Time.deltaTime  * Vars.transitionSpeed),Mathf.Lerp(s,open?1:0, Time.deltaTime  * Vars.transitionSpeed), 1);
		}

		//-- Login view
		private void setupLogin(){
			Debug.Log(PlayerPrefs.HasKey("rememberMeID"));
			// Fills the form from the values SeSouvenir saved on the last successful login with
			// the toggle on.
			if(PlayerPrefs.HasKey("rememberMeID")){
				GameObject.Find("login/toggle_remember").GetComponent<Toggle>().isOn=true;
				userMail=PlayerPrefs.GetString("rememberMeID");
				GameObject.Find("login/input_email").GetComponent<InputField>().text = userMail;
				userPassword=PlayerPrefs.GetString("rememberMeMDP");
				GameObject.Find("login/input_password").GetComponent<InputField>().text = userPassword;
			}else{
				GameObject.Find("login/toggle_remember").GetComponent<Toggle>().isOn=false;
			}
		}
		/// <summary>
		/// Runs only after a successful login: it saves the field contents when "Remember me" is on
		/// and deletes them when it is off, so unchecking clears earlier saved values.
		/// </summary>
		private void SeSouvenir(){
			if(GameObject.Find("login/toggle_remember").GetComponent<Toggle>().isOn) {
				PlayerPrefs.SetString("rememberMeID",GameObject.Find("login/input_email").GetComponent<InputField>().text);
				PlayerPrefs.SetString("rememberMeMDP",GameObject.Find("login/input_password").GetComponent<InputField>().text);
			}else{
				PlayerPrefs.DeleteKey("rememberMeID");
				PlayerPrefs.DeleteKey("rememberMeMDP");
			}
		}
		/// <summary>
		/// Sets WWWCall.hasConnection from the reply, where only the exact text "pong" counts as
		/// connected. With next set it continues into login (signin true) or signup; offline it
		/// only shows a message and grants nothing.
		/// </summary>
		public IEnumerator ping(bool next=false,bool signin=false){
			string pingResponse="";
			yield return StartCoroutine(WWWCall.asynchronousCall("ping.php",
				delegate(string value) {
					pingResponse = value;
				}));
			if(pingResponse=="pong") WWWCall.hasConnection=true;
			else WWWCall.hasConnection=false;
			if(!WWWCall.hasConnection)setError(noConnectionString);
			if(next){
				if(WWWCall.hasConnection){
					if(signin) StartCoroutine(login());
					else StartCoroutine(signup());
				}else{
					// Whether credentials were remembered only changes the message shown; no login
					// follows in either case.
					if(PlayerPrefs.HasKey("rememberMeID")){
						setError(offlineLoginString);
					}else if (!PlayerPrefs.HasKey("rememberMeID")){
						setError(rememberMeString);
					}
				}
			}
		}

		/// <summary>
		/// Values are trimmed before use, and the info text is cleared before the new status is
		/// shown.
		/// </summary>
		public void prepareLogin(){
			userMail=GameObject.Find("login/input_email").GetComponent<InputField>().text.Trim();
			userPassword=GameObject.Find("login/input_password").GetComponent<InputField>().text.Trim();
			setError("");
			// hasConnection is whatever the last ping left; if it was false, a new ping runs first
			// and login follows only if it succeeds.
			if(WWWCall.hasConnection){
				setError(logingInString);
				StartCoroutine(login());
			}else{
				setError(verifyingConnectionString);
				StartCoroutine(ping(true,true));
			}
		}

		/// <summary>
		/// The reply is parsed into a table named "login" in the static database. An empty table
		/// means an unknown email; otherwise the first row's user_password_valid must be 1 and its
		/// user_active must be 1 or 2.
		/// </summary>
		private IEnumerator login(){
			string response="";
			//-- Set data
			WWWCall.data.Add("email",userMail);
			WWWCall.data.Add("clientId",clientId);
			WWWCall.data.Add("password",userPassword);

			yield return StartCoroutine(WWWCall.asynchronousCallFullURL (baseUrl+scriptFolder+"login.php",
				delegate(string value) {
					response = value;
				}));
			//-- Load Response into the memoryDB
			dbb.addTable("login",Table.LoadFromText(response),false);
			//-- Check Response
			if(!dbb.getTable("login").isEmpty()){
				if(dbb.getTable("login").getFirstOccurrence().getFieldint("user_password_valid")==1){
					int userStatut = dbb.getTable("login").getFirstOccurrence().getFieldint("user_active");
					if(userStatut==1 || userStatut==2){
						SeSouvenir();
						setError(loggedInString);
						// Leaves the "Logged in" message visible for one second before moving to
						// the next page.
						yield return new WaitForSeconds(1);

						//-- Set LoginDate
						PlayerPrefs.SetString("ticks",DateTime.Now.Ticks.ToString());
						accessGranted();
					}else{
						setError(noAccesString);
					}
				}else{
					setError(wrongPasswordString);
				}
			}else{
				setError(wrongEmailString);
			}
		}

		//-- Signup view
		public void prepareSignup(){
			// Every signup field is read and trimmed, even the optional ones.
			userFirstName=		GameObject.Find("signup/input_firstName").GetComponent<InputField>().text.Trim();
			userLastName=		GameObject.Find("signup/input_lastName").GetComponent<InputField>().text.Trim();
			userSociety=		GameObject.Find("signup/input_company").GetComponent<InputField>().text.Trim();
			userFunction=		GameObject.Find("signup/input_job").GetComponent<InputField>().text.Trim();
			userWebsite=		GameObject.Find("signup/input_website").GetComponent<InputField>().text.Trim();
			userMail=			GameObject.Find("signup/input_email").GetComponent<InputField>().text.Trim();
			userPhone=			GameObject.Find("signup/input_phone").GetComponent<InputField>().text.Trim();
			userPassword=		GameObject.Find("signup/input_password").GetComponent<InputField>().text.Trim();
			setError("");
			if(WWWCall.hasConnection){
				// With terms enabled the popup is shown first and the request is sent only from
				// popup_yes.
				if(showTermsAndConditions){
					showPopup();
				}else{
					setError(registeringString);
					StartCoroutine(signup());
				}
			}else{
				setError(verifyingConnectionString);
				StartCoroutine(ping(true,false));
			}
		}


		/// <summary>
		/// Requires first name, last name, email and password plus a valid email. Empty optional
		/// fields are sent as "N/A". The reply strings "noAdmin", "already" and "mailed" each map
		/// to a message, and any other reply shows the email error.
		/// </summary>
		private IEnumerator signup(){
			if(userFirstName!="" && userLastName!="" && userMail!="" && userPassword!=""){
				if(WWWCall.emailIsValid(userMail)){
					string response="";
					// Replacing blanks with "N/A" writes into the fields themselves, so a later
					// attempt sends "N/A" unless the fields are read again.
					if(userSociety==""){userSociety="N/A";}
					if(userWebsite==""){userWebsite="N/A";}
					if(userFunction==""){userFunction="N/A";}
					if(userPhone==""){userPhone="N/A";}
					if(npiNumber==""){npiNumber="N/A";}
					//-- Set Datas
					WWWCall.data.Add("firstName",userFirstName);
					WWWCall.data.Add("lastName",userLastName);
					WWWCall.data.Add("company",userSociety);
					WWWCall.data.Add("function",userFunction);
					WWWCall.data.Add("website",userWebsite);
					WWWCall.data.Add("phone",userPhone);
					WWWCall.data.Add("npi",npiNumber);
					WWWCall.data.Add("email",userMail);
					WWWCall.data.Add("password",userPassword);
					WWWCall.data.Add("client",clientId);

					//-- Call signup
					yield return StartCoroutine(WWWCall.asynchronousCallFullURL (baseUrl+scriptFolder+"signup.php",
						delegate(string value) {
							response = value;
						}));
					if(response=="noAdmin") 			setError(noAdminError);
					else if(response=="already") 		setError(alreadyRegisteredString);
					else if(response=="mailed") 		setError(emailSentString);
					else 								setError(emailErrorString);

					// Keeps the result message visible for three seconds; setState then clears it.
					yield return new WaitForSeconds(3);
					setState("login");
				}else{
					setError(emailNotValidString);
				}
			}else{
				setError(fillAllFieldsString);
			}
		}

		//-- States Views
		public void setError(string s){
			txt_info.text=s;
		}
		/// <summary>
		/// Any state other than "login" or "signup" hides both forms.
		/// </summary>
		public void setState(string s){
			state=s;
			switch(state){
			case "login":
				login_go.SetActive(true);
				signup_go.SetActive(false);
				break;
			case "signup":
				login_go.SetActive(false);
				signup_go.SetActive(true);
				break;
			default:
				login_go.SetActive(false);
				signup_go.SetActive(false);
				break;
			}
			// Switching state always clears the current message.
			setError("");
		}




		/// <summary>
		/// Both the automatic path in Init and a successful login end here, and navigation is
		/// handed to the Main singleton.
		/// </summary>
		public void accessGranted(){
			granted=true;
			Debug.Log("Acces granted");
			Main.Instance.goToPage("Intro");
		}

		//-- Actions
		private void Reset(){
		}
}
