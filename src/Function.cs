/*
 * Reorders and validates date strings, cleans up text, converts colours to and from hex, builds
 * textures (alpha masking, normal maps), takes screenshots, and does small geometry and timing
 * math. The methods keep no shared state except mobilePos, which setMobilePos fills from the first
 * touch and getNormalizedMousePosition returns. Date output takes its separators from Texts._, so
 * it is only localized once the Texts dictionary is filled. The screenshot is passed as PNG bytes
 * to IOData.SavePictureInGallery, and a colour difference runs RGBtoXYZ, then XYZtoLAB, then a
 * distance.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.IO;
using System.Net.NetworkInformation;
using System.Globalization;

public static class Function{
    public static Vector2 mobilePos = Vector2.zero;
    public static Sprite GetSprite(Texture2D t)
    {
        return Sprite.Create(t,new Rect(0f,0f,t.width,t.height),new Vector2(0.5f,0.5f));
    }

    public static string getGuid(){
        // The 16 GUID bytes give 24 base64 characters; removing the padding, plus and slash leaves
        // an identifier of at most 22 characters.
        return System.Convert.ToBase64String (System.Guid.NewGuid().ToByteArray()).Replace ("=", "").Replace ("+", "").Replace ("/", "").Replace ("|", "");
    }

    public static int GetPlatform(){
        return 3;
    }

    /// <summary>
    /// Reorders dd/mm/yyyy into yyyy/mm/dd; input that fails isDateGoodFormat returns the fixed
    /// placeholder instead of throwing.
    /// </summary>
    public static string formatDate(string s){
        if(!isDateGoodFormat(s))
            return "0000-00-00";
        string[] values = s.Split ("/" [0]);
        return values[2] + "/" + values[1] + "/" + values[0];
    }
    /// <summary>
    /// Expects "yyyy-mm-dd hh:mm:ss" and outputs day, month, year, the localized joining word and
    /// hours:minutes; seconds are dropped, and a missing translation shows the key itself.
    /// </summary>
    public static string DateTimeToString(string datetime){
        string[] values = datetime.Split (" " [0]);
        string[] dates = values [0].Split ("-" [0]);
        string[] hours = values [1].Split (":" [0]);
        string separator = Texts._ ("date_separator");
        string dateTimeSeparator = Texts._ ("date_time_separator");
        string timeSeparator = Texts._ ("time_separator");
        return dates [2] + separator + dates [1] + separator + dates [0] + " " + dateTimeSeparator + " " + hours [0] + timeSeparator + hours [1];
    }
    public static string DateToString(string datetime){
        string[] dates = datetime.Split ("-" [0]);
        string separator = Texts._ ("date_separator");
        return dates [2] + separator + dates [1] + separator + dates [0];
    }
    public static DateTime getDateTime(string datetime){
        string[] values = datetime.Split (" " [0]);
        string[] dates = values [0].Split ("-" [0]);
        string[] hours = values [1].Split (":" [0]);
        return new DateTime (int.Parse (dates[0]), int.Parse (dates [1]), int.Parse(dates [2]), int.Parse(hours [0]), int.Parse(hours [1]), int.Parse(hours [2]));
    }
    public static bool isDateGoodFormat(string s){
        // Accepts only dd/mm/yyyy for years 1900 to 9999; days 29 to 31 appear only in months that
        // have them, and 29/02 only when the year's last two digits are a multiple of four.
        Regex regex = new Regex(@"(^(((0[1-9]|1[0-9]|2[0-8])[\/](0[1-9]|1[012]))|((29|30|31)[\/](0[13578]|1[02]))|((29|30)[\/](0[4,6,9]|11)))[\/](19|[2-9][0-9])\d\d$)|(^29[\/]02[\/](19|[2-9][0-9])(00|04|08|12|16|20|24|28|32|36|40|44|48|52|56|60|64|68|72|76|80|84|88|92|96)$)");
        return regex.IsMatch(s);
    }

    public static string RemoveDiacritics(string input){ 
        // FormD splits "é" into "e" plus a combining accent, which the loop drops as a non-spacing
        // mark before recomposing.
        string sFormDé = input.ToLower().Normalize(NormalizationForm.FormD);
        int sLen=sFormDé.Length;
        var sb=new StringBuilder();
        for(int i=0;i<sLen;i++){
            var uC=CharUnicodeInfo.GetUnicodeCategory(sFormDé[i]); if (uC!=UnicodeCategory.NonSpacingMark)
                sb.Append(sFormDé[i]);
        }
        return sb.ToString().Normalize(NormalizationForm.FormC);
    }
    public static bool emailIsValid(string email){
        string MatchEmailPattern =
            @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";
        if (Regex.IsMatch(email, MatchEmailPattern)){
            if (Regex.Replace(email, MatchEmailPattern, String.Empty).Length == 0)
                return true;
            else
                return false;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Copies the mask's alpha onto the diffuse colours pixel by pixel into a new texture; the mask
    /// needs at least as many pixels, and the same size to stay aligned.
    /// </summary>
    public static Texture2D CreateUsingMaskAlpha(Texture2D diffuse, Texture2D mask)
    {
        Texture2D maskedTexture = new Texture2D(diffuse.width, diffuse.height, TextureFormat.RGBA32, false);
        Color[] diffusePixels = diffuse.GetPixels();
        Color[] maskPixels = mask.GetPixels();
        for (int i = 0; i < diffusePixels.Length; i++)
        {
            diffusePixels[i].a = maskPixels[i].a;
        }

        maskedTexture.SetPixels(diffusePixels);
        maskedTexture.Apply();

        return maskedTexture;
    }

    public static Color desaturate(Color c){
        // Uses the brightest channel, not an average: (0.2, 0.8, 0.5) becomes grey 0.8 with alpha
        // 1.
        float val = Mathf.Max(Mathf.Max(c.r,c.g),c.b);
        return new Color(val,val,val);
    }

    public static string ColorToHex(Color32 color)
    {
        return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2") + color.a.ToString("X2");
    }

    /// <summary>
    /// Reads the RRGGBBAA layout written by ColorToHex; fewer than eight characters or a leading
    /// '#' makes parsing throw.
    /// </summary>
    public static Color HexToColor(string hex)
    {
        byte r = byte.Parse(hex.Substring(0,2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2,2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4,2), System.Globalization.NumberStyles.HexNumber);
        byte a = byte.Parse(hex.Substring(6,2), System.Globalization.NumberStyles.HexNumber);
        return new Color32(r,g,b,a);
    }

    public static IEnumerator TakeScreenshot() {
        yield return new WaitForEndOfFrame ();
        int width = Screen.width;
        int height = Screen.height;
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0,0,width,height),0,0);
        tex.Apply();
        byte[] bytes = tex.EncodeToPNG();
        UnityEngine.Object.Destroy(tex);
        DateTime date = DateTime.Now;
        string datestring = date.Year.ToString() + date.Month.ToString("d2") + date.Day.ToString("d2") + "_" + date.Hour.ToString("d2") + date.Minute.ToString("d2") + date.Second.ToString("d2");
        IOData.SavePictureInGallery ("BelteNo_Screenshot_" + datestring + ".png",bytes);
    }

    public static int array2dTo1d(int x, int y, int width){
        return y*width+x;
    }

    public static int nearestHighestPowerOf2(int x){
        // Trace for 5: decrement to 4, the ORs give 6 then 7, and the increment gives 8; an exact
        // power such as 8 stays 8, and 0 returns 0.
        x--;
        x |= x >> 1; 
        x |= x >> 2;
        x |= x >> 4; 
        x |= x >> 8; 
        x |= x >> 16;
        x++;
        return x;
    }

    public static void setLayerRecursively(GameObject obj, int newLayer) {
        if (null == obj)
        {
            return;
        }

        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
            setLayerRecursively(child.gameObject, newLayer);
        }
    }

    /// <summary>
    /// Fraction of timer seconds elapsed since start (a realtimeSinceStartup value), clamped to
    /// 0..1; start 10, timer 4 and now 12 give 0.5.
    /// </summary>
    public static float getTimerNormalized(float start, float timer){
        return Mathf.Clamp01((Time.realtimeSinceStartup-start) / timer);
    }

    /// <summary>
    /// Returns pixel coordinates with y from the top, not 0..1 values: the first touch if there is
    /// one, otherwise the last stored position.
    /// </summary>
    public static Vector2 getNormalizedMousePosition() {
        setMobilePos ();
        return Function.mobilePos;
    }

    public static void setMobilePos(){
        if (Input.touchCount > 0) {
            Function.mobilePos = new Vector2 (Input.touches [0].position.x,Screen.height-Input.touches [0].position.y);
        }
    }

    /// <summary>
    /// Writes the source green channel as grey RGB and the source red channel as alpha into a
    /// mipmapped texture.
    /// </summary>
    public static Texture2D toNormalMap(Texture2D t){
        Texture2D output = new Texture2D(t.width, t.height, TextureFormat.ARGB32,true);
        Color c;
        for (int i = 0; i < t.width; i++){
            for (int j = 0; j < t.height; j++){
                c.r = t.GetPixel(i, j).g;
                c.g = c.r;
                c.b = c.r;
                c.a = t.GetPixel(i, j).r;
                output.SetPixel(i, j, c);
            }
        }
        output.mipMapBias = 0;
        output.filterMode = FilterMode.Trilinear;
        output.anisoLevel = 9;
        output.Apply();
        return output;
    }
    public static Texture2D toNormalMapFromGrayscale(Texture2D t, float distortion){
        float x0, x1, y0, y1;
        float dx, dy;
        Texture2D output = new Texture2D(t.width, t.height, TextureFormat.RGBA32,true);
        for (int i = 0; i < t.width; i++){
            for (int j = 0; j < t.height; j++){
                x0 = t.GetPixel(i-1, j).r;
                x1 = t.GetPixel(i+1, j).r;
                y0 = t.GetPixel(i, j-1).g;
                y1 = t.GetPixel(i, j+1).g;
                // Neighbour differences of red (horizontal) and green (vertical) are mapped from
                // -1..1 to 0..1, so flat areas give 0.5; x0 0.6 and x1 0.4 give dx 0.6.
                dx = (x0 - x1 + 1) * 0.5f;
                dy = (y0 - y1 + 1) * 0.5f;
                output.SetPixel(i, j, new Color(Mathf.Clamp01(sCurve(dx,distortion)), Mathf.Clamp01(sCurve(dy,distortion)), 1f, 1f));
            }
        }
        output.mipMapBias = 0;
        output.filterMode = FilterMode.Trilinear;
        output.anisoLevel = 9;
        output.Apply();
        return output;
    }
    /// <summary>
    /// Logistic curve centred on 0.5 whose steepness runs from 5 at distortion 0 to 15 at 1; with
    /// distortion 0, an input of 0.6 maps to about 0.62.
    /// </summary>
    public static float sCurve(float x, float distortion){
        return 1/(1+Mathf.Exp(-Mathf.Lerp(5,15,distortion)*(x-0.5f)));
    }

    /// <summary>
    /// Converts sRGB to CIE XYZ on a 0..100 scale: each channel is linearized (linear below
    /// 0.04045, 2.4 power above) and then multiplied by the D65 matrix; alpha is ignored.
    /// </summary>
    static private Vector3 RGBtoXYZ (Color c){
        float r, g, b;
        r = c.r;
        g = c.g;
        b = c.b;
        if ( r > 0.04045f )
            r = Mathf.Pow( ( r + 0.055f ) / 1.055f, 2.4f );
        else
            r = r / 12.92f;

        if ( g > 0.04045f )
            g = Mathf.Pow( ( g + 0.055f ) / 1.055f, 2.4f );
        else
            g = g / 12.92f;

        if ( b > 0.04045f )
            b = Mathf.Pow( ( b + 0.055f ) / 1.055f, 2.4f );
        else
            b = b / 12.92f;
        r *= 100;
        g *= 100;
        b *= 100;
        float x = r * 0.4124f + g * 0.3576f + b * 0.1805f;
        float y = r * 0.2126f + g * 0.7152f + b * 0.0722f;
        float z = r * 0.0193f + g * 0.1192f + b * 0.9505f;

        return new Vector3(x,y,z);
    }

    static private float getColorDifference(Color a, Color b){
        Vector3 xyzA = RGBtoXYZ(a); 
        Vector3 xyzB = RGBtoXYZ(b); 
        Vector3 vA = XYZtoLAB(xyzA);
        Vector3 vB = XYZtoLAB(xyzB);
        return Mathf.Sqrt(Mathf.Pow( vB.x - vA.x, 2) + Mathf.Pow( vB.y - vA.y, 2) + Mathf.Pow( vB.z - vA.z, 2));
    }


    /// <summary>
    /// Divides by the D65 white, so white gives L 100 with a and b near 0; below 0.008856 a linear
    /// segment replaces the cube root.
    /// </summary>
    static private Vector3 XYZtoLAB (Vector3 c){
        float x = c.x / 95.047f;
        float y = c.y / 100.0f;
        float z = c.z / 108.883f;

        if ( x > 0.008856f )
            x = Mathf.Pow( x , ( 1.0f/3.0f ));
        else
            x = ( 7.787f * x ) + ( 16.0f / 116.0f );

        if ( y > 0.008856f )
            y = Mathf.Pow( y , ( 1.0f/3.0f ));
        else
            y = ( 7.787f * y ) + ( 16.0f / 116.0f );

        if ( z > 0.008856f )
            z = Mathf.Pow( z , ( 1.0f/3.0f ));
        else
            z = ( 7.787f * z ) + ( 16.0f / 116.0f );

        float l = ( 116.0f * y ) - 16.0f;
        float a = 500.0f * ( x - y );
        float b =  200.0f * ( y - z );
        return new Vector3(l,a,b);
    }

    public static string returnHtml(string s){
        return  s.Replace("{", "<").Replace("}", ">");
    }

    /// <summary>
    /// Even-odd ray casting on the point truncated to integers: each edge crossing the horizontal
    /// line to the left of the point flips inside, and j trails i so the closing edge is included.
    /// </summary>
    public static bool pointInLoop(Vector2 pos, Vector2[] p){
        int x = (int)pos.x;
        int y = (int)pos.y;
        int j = p.Length-1;
        bool inside = false;
        for (int i = 0; i < p.Length; i++) {
            // Requiring one end strictly below and the other at or above counts a vertex on the
            // line once and skips horizontal edges, so the division never divides by zero.
            if ( (p[i].y < y && p[j].y >= y) || (p[j].y < y && p[i].y >= y) ) {
                // For the square (0,0),(10,0),(10,10),(0,10) and pos (5,5), only the left edge,
                // met at x 0, lies left of 5, so the result is true.
                if (p[i].x + (y-p[i].y) / (p[j].y-p[i].y) * (p[j].x-p[i].x) < x)
                    inside = !inside;
            }
            j = i;
        }
        return inside;
            
    }
}
