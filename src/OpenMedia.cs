/*
 * A singleton, set in Awake, that opens PDFs in a given viewer or plays videos full screen. Both
 * load files under IOData.path plus WWWCall.dataFolder. Neither does anything while
 * OnHoldSend.Holded is set, so a completed hold does not also open the media.
 */
using UnityEngine;
using Paroxe.PdfRenderer;
using UnityEngine.Events; 

public class OpenMedia : MonoBehaviour {

	public static OpenMedia Instance;

	void Awake () {
		Instance = this;
	}
    

    //PDF
	public void openPDFCoroutine(string s, GameObject pdfGo, PDFViewer pdf) {
	
		if(!OnHoldSend.Holded)
			openPdf (s, pdfGo, pdf);
		
	}

	private void openPdf(string s, GameObject pdfGo, PDFViewer pdf) {
		pdfGo.SetActive (true);
		pdf.FilePath = IOData.path + WWWCall.dataFolder + s;
	}


	//video
	public void playVideo(int resourceId) {
        Resource r = null;
        r = Resource.GetResource(resourceId);
		// A video resource resolves to "<id>/<filename>" under the data folder. For example, id 12
		// and "a.mp4" give "12/a.mp4".
		playVideo (r.getId ()+"/"+r.getFilename ());
	}

	public void playVideo(string s) {
		if(!OnHoldSend.Holded) {
			Debug.Log (IOData.path + WWWCall.dataFolder + s);
			Handheld.PlayFullScreenMovie (IOData.path + WWWCall.dataFolder + s, Color.black, FullScreenMovieControlMode.Full);
		}
	}


}
