/*
 * Drives a video panel: a static Instance points at the last awakened view, Init finds the player,
 * buttons and slider among the children once, loadVideo starts a coroutine that prepares and plays
 * a file from the data folder, and each frame the slider mirrors playback position unless a drag
 * has paused that sync.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

public class VideoView : MonoBehaviour
{
    public static VideoView Instance;

    GameObject videoPlayer;

    GameObject btn_play;
    GameObject btn_pause;
    GameObject btn_stop;
    GameObject slider_slider;
    bool update = true;
    bool first = true;

    private void Awake()
    {
        Instance = this;
        Init();
    }
    private void Init()
    {
        if (first)
        {
            slider_slider = transform.Find("Image/slider_slider").gameObject;
            btn_play = transform.Find("Image/btn_play").gameObject;
            btn_pause = transform.Find("Image/btn_pause").gameObject;
            btn_stop = transform.Find("Image/btn_stop").gameObject;
            videoPlayer = transform.Find("videoPlayer").gameObject;

            first = false;
        }
    }
    public void loadVideo(string s)
    {
        StartCoroutine(playVideo(s));
    }

    /// <summary>
    /// Polls isPrepared, yielding a zero-second wait, about one frame, per check, before playing at
    /// normal speed and re-enabling slider sync.
    /// </summary>
    public IEnumerator playVideo(string name)
    {

        string path = IOData.path + WWWCall.dataFolder + name;
        videoPlayer.GetComponent<VideoPlayer>().url = "file://" + path;
        videoPlayer.GetComponent<VideoPlayer>().Prepare();
        WaitForSeconds waitTime = new WaitForSeconds(0f);
        while (!videoPlayer.GetComponent<VideoPlayer>().isPrepared)
        {
            yield return waitTime;
        }

        videoPlayer.GetComponent<VideoPlayer>().playbackSpeed = 1;
        videoPlayer.GetComponent<VideoPlayer>().Play();
        update = true;

    }



    private void Reset()
    {

    }
    /// <summary>
    /// Max is set to the frame count and value to the current frame; for example, frame 300 of 1200
    /// puts the handle a quarter of the way along.
    /// </summary>
    private void Update()
    {
        if (update)
        {
            float progress = 0;
            slider_slider.GetComponent<UnityEngine.UI.Slider>().maxValue = (int)videoPlayer.GetComponent<VideoPlayer>().frameCount;
            progress = videoPlayer.GetComponent<VideoPlayer>().frame;
            slider_slider.GetComponent<UnityEngine.UI.Slider>().value = progress;
        }
    }
    /// <summary>
    /// Stopping sync while dragging keeps Update from pulling the handle back to the playing frame.
    /// </summary>
    public void beginDrag()
    {
        update = false;
    }
    public void endDrag()
    {
        update = true;
    }
    public void setFrameBySlider()
    {
        jumpToFrame(slider_slider.GetComponent<UnityEngine.UI.Slider>().value);
    }
    /// <summary>
    /// The cast truncates, so a slider value of 120.7 seeks to frame 120.
    /// </summary>
    private void jumpToFrame(float frame)
    {
        videoPlayer.GetComponent<VideoPlayer>().frame = (long)frame;
    }


}
