using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

#if UNITY_PS4
using UnityEngine.PS4;
using UnityEngine.Analytics;
#endif
public static class IOData{
	public static string md5Suffix = ".md5";
	public static string path;
    public static void setPath(){
        path = Application.persistentDataPath + "/";
    }
	public static bool Exists(string filename){
		return File.Exists (path + filename);
	}
	public static void SaveFile(string filename, byte[] bytes){
		checkDirectories (filename);
		FileStream f = File.Open (path + filename, FileMode.Create);
		new BinaryWriter (f).Write (bytes);
		f.Close ();
		createMd5File (filename, getActualMd5(filename));
	}
	public static void SaveTexture(string filename, Texture2D texture){
		byte[] bytes;
		bytes = texture.EncodeToPNG ();
		FileStream f = File.Open (path + filename, FileMode.Create);
		new BinaryWriter (f).Write (bytes);
		f.Close ();
	}
	public static void SaveTextureElsewhere(string filename, Texture2D texture){
		byte[] bytes;
		bytes = texture.EncodeToPNG ();
		checkDirectoriesElsewhere (filename);
		FileStream f = File.Open (filename, FileMode.Create);
		new BinaryWriter (f).Write (bytes);
		f.Close ();
	}
    public static IEnumerator LoadTexture(string filename, System.Action<Texture2D> texture){
        WWW w = new WWW("file://" + path + filename);
        yield return w;
        texture(w.texture);
    }
    
	public static void SavePictureInGallery(string filename, byte[] bytes){
        string path_gallery = "/mnt/sdcard/Vision/";
        if (!Directory.Exists(path_gallery))
            Directory.CreateDirectory(path_gallery);
        FileStream f = File.Open(path_gallery + filename, FileMode.Create);
        new BinaryWriter(f).Write(bytes);
        f.Close ();
        Debug.Log("Screenshot : " + path_gallery + filename);
    }
	public static void createMd5File(string filename, string md5){
		FileStream f = File.Open (path + filename + md5Suffix, FileMode.Create);
		new BinaryWriter (f).Write (System.Text.Encoding.UTF8.GetBytes(md5));
		f.Close ();
	}
	public static string getMd5(string filename){
		if (Exists (filename + md5Suffix)) {
			string md5 = File.ReadAllText(path+filename + md5Suffix);
			if(md5 == ""){
				return getActualMd5(filename);
			}else{
				return md5;
			}
		} else {
			return getActualMd5(filename);
		}
	}
	public static string getActualMd5(string filename){
		if (Exists (filename)) {
			FileStream file = new FileStream(path+filename, FileMode.Open, FileAccess.Read);
			var md5 = new MD5CryptoServiceProvider();
			var hash = md5.ComputeHash(file);
			file.Close();
			var sb = new StringBuilder();

			for (int i = 0; i < hash.Length; i++)
			{
				sb.Append(hash[i].ToString("x2"));
			}
			var result = sb.ToString();
			createMd5File(filename,result);
			return result;
		}
		return "";
	}
	public static void checkDirectories(string filename){
		if (Exists (filename)) {
			return;
		}
		String[] values = filename.Split ("/" [0]);
		string updatePath = "";
		for (int i = 0; i < values.Length - 1; i++) {
			updatePath += values [i] + "/";
			if (!Directory.Exists (path + updatePath)) {
				Directory.CreateDirectory (path + updatePath);
			}
		}
	}
	public static void checkDirectoriesElsewhere(string filename){
		if (Exists (filename)) {
			return;
		}
		String[] values = filename.Split ("/" [0]);
		string updatePath = "";
		for (int i = 0; i < values.Length - 1; i++) {
			updatePath += values [i] + "/";
			if (!Directory.Exists (updatePath)) {
				Directory.CreateDirectory (updatePath);
			}
		}
	}
}
