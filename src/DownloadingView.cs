/*
 * Drives a progress slider for a resource download: initLoading shows the loader, zeroes the
 * slider and sets its maximum, and setState moves the slider, hiding the loader once the value
 * reaches that maximum.
 */
using UnityEngine;
using UnityEngine.UI;

public class DownloadingView : MonoBehaviour
{

	public GameObject slider;
	public int maxValue;
	private int currentValue;
	public GameObject loader;
	public Text message;

	void Init()
	{
		loader.SetActive (false);
	}

	public void initLoading(int maxV)
	{
		maxValue = maxV;
		currentValue = 0;
		loader.SetActive (true);
		slider.GetComponent<Slider> ().value = 0;
		slider.GetComponent<Slider> ().maxValue = maxValue;
		message.text = (Vars.currentLang.getId () == 1) ? "Synchronisation des ressources en cours" : "Synchronization of resources in progress";

	}

	public void setState(int v)
	{
		slider.GetComponent<Slider> ().value = v;
		if (v >= maxValue) 
		{
			loader.SetActive (false);
		}
	}
}
