/*
 * Tests the product viewer's media buttons: opening PDFs and videos, long presses that queue files
 * for sending, the mail built from that queue, video seeking, the Android PDF path and a chosen
 * photo. Each test acts through clicks, holds and messages sent to scene objects, then checks
 * recorded effects such as Handheld.played, AndroidJavaObject.calls and Application.openedUrls
 * together with Vars and the button states.
 */
using System.Linq;
using Paroxe.PdfRenderer;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

/// <summary>J11 PDFs and videos, J12 the send list and the photo.</summary>
public class MediaTests
{
    /// <summary>
    /// A button counts as queued when its img_send child is active.
    /// </summary>
    static bool badge(string button) => World.Find(button).transform.Find("img_send").gameObject.activeSelf;

    [Fact]
    public void PdfAndVideoButtonsHandOnTheFilesPath()
    {
        using var w = new World().Viewer();

        w.Do("click btn_pdf_43");
        Assert.Equal(IOData.path + "data/43/brochure.pdf", QUABETROView.Instance.pdfViewer.FilePath);
        Assert.True(QUABETROView.Instance.pdfViewerGo.activeSelf);

        w.Do("click btn_video_40");
        Assert.Equal(IOData.path + "data/40/presentation.mp4", Handheld.played.Single());
    }

    [Fact]
    public void NothingOpensRightAfterALongPress()
    {
        using var w = new World().Viewer();

        // Each hold is given slightly longer than its duration, so the press completes before the
        // next one starts; a long press opens neither the PDF nor the video.
        w.Do("hold btn_pdf_44 1.2");
        w.Run(1.3f);
        w.Do("hold btn_video_41 1.2");
        w.Run(1.3f);

        Assert.False(QUABETROView.Instance.pdfViewerGo.activeSelf);
        Assert.Empty(Handheld.played);
    }

    [Fact]
    public void VideoViewPlaysAndItsSliderSeeks()
    {
        using var w = new World().Viewer();
        var player = World.Get<VideoPlayer>("video/videoPlayer");
        var slider = World.Get<Slider>("video/Image/slider_slider");

        VideoView.Instance.loadVideo("40/presentation.mp4");
        w.Run(0.2f);
        Assert.Equal("file://" + IOData.path + "data/40/presentation.mp4", player.url);
        Assert.True(player.isPlaying);
        Assert.Equal(300, slider.maxValue);

        // The slider runs from 0 to 300 in frames, so setting it to 150 seeks the player to frame
        // 150.
        w.Do("slide video/Image/slider_slider 150");
        Assert.Equal(150, player.frame);
        Assert.Equal(150, slider.value);
    }

    [Fact]
    public void OpenPdfOnAndroidReachesStartActivity()
    {
        using var w = new World().Start();

        // Sends openPDF with the path to the Main Camera object; the last Android call recorded
        // must be startActivity, with nothing logged as an error.
        w.Do("message \"Main Camera\" openPDF /sdcard/brochure.pdf");

        Assert.Equal("startActivity", AndroidJavaObject.calls.Last());
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void LongPressesQueueAndUnqueueAndTheMailCarriesALinkAFile()
    {
        using var w = new World().Viewer();
        Assert.False(World.Get<Button>("btn_send").interactable);

        // A short click plays the video and queues nothing.
        w.Do("click btn_video_40");
        w.Run(2);
        Assert.Empty(Vars.toSend);
        w.Do("hold btn_video_40 1.5");
        w.Run(1.6f);
        Assert.True(badge("btn_video_40"));
        Assert.True(World.Get<Button>("btn_send").interactable);
        // A second long press on a queued button removes it again, and with the queue empty, send
        // is disabled.
        w.Do("hold btn_video_40 1.2");
        w.Run(1.3f);
        Assert.False(badge("btn_video_40"));
        Assert.False(World.Get<Button>("btn_send").interactable);

        foreach (string b in new[] { "btn_video_40", "btn_pdf_43" })
        {
            w.Do("hold " + b + " 1.2");
            w.Run(1.3f);
        }
        w.Do("click btn_send");

        // The mailto URL is unescaped so its subject and the HTML links in its body can be matched
        // as plain text.
        string mail = System.Uri.UnescapeDataString(Application.openedUrls.Single());
        Assert.StartsWith("mailto:sales@example.com?subject=Vos documents&body=Bonjour,<br>voici vos documents :", mail);
        // Each link carries the server URL plus the data path, a title made of the product and
        // media names, and the MIME type.
        Assert.Contains("<a href='" + w.url + "/data/40/presentation.mp4' title='Loader X - Presentation video 'target='_blank' type='video/mp4'>", mail);
        Assert.Contains("<a href='" + w.url + "/data/43/brochure.pdf' title='Loader X - Brochure 'target='_blank' type='application/pdf'>", mail);

        // A sent result from the mail composer empties the queue, hides every badge and disables
        // send.
        w.Do("message Canvas/QUABETRO mailComposerFinished sent");
        Assert.Empty(Vars.toSend);
        Assert.False(badge("btn_video_40") || badge("btn_pdf_43"));
        Assert.False(World.Get<Button>("btn_send").interactable);
    }

    [Fact]
    public void ChosenPhotoMarksTheButtonAndALongPressClearsIt()
    {
        using var w = new World().Viewer();

        // The picker message stores the photo path, shows img_taken, locks the photo button and
        // enables send.
        w.Do("message Canvas/QUABETRO imagePickerChoseImage /photos/1.jpg");
        Assert.Equal("/photos/1.jpg", Vars.pathPictureToSend);
        Assert.Equal(1, World.Get<Image>("btn_photo/img_taken").color.a);
        Assert.False(World.Get<Button>("btn_photo").interactable);
        Assert.True(World.Get<Button>("btn_send").interactable);

        w.Do("hold btn_photo 1.2");
        w.Run(1.3f);
        // A long press on the photo button sets the path back to the empty string.
        Assert.Equal("", Vars.pathPictureToSend);
        Assert.Equal(0, World.Get<Image>("btn_photo/img_taken").color.a);
        Assert.False(World.Get<Button>("btn_send").interactable);
    }
}
