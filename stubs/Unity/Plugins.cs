// Stand-in for two engine plug-ins that no registry serves: the PDF renderer's viewer and the scroll-snap
// extension. They print what they were asked to show.
using System;
using System.Collections;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    /// <summary>The PDF renderer's viewer: prints the file it was handed.</summary>
    public class PDFViewer : MonoBehaviour
    {
        string path;
        public string FilePath
        {
            get => path;
            set { path = value; Console.WriteLine("[PDFViewer] show " + value); }
        }
    }
}

namespace UnityEngine.UI.Extensions
{
    /// <summary>Horizontal scroll snap: its Start counts the pages under its content and shows the first.</summary>
    public class HorizontalScrollSnap : MonoBehaviour
    {
        public int pageCount { get; private set; }
        public IEnumerator Start()
        {
            Transform content = transform.Find("content");
            pageCount = 0;
            if (content != null) foreach (Transform t in content) if (!t.gameObject.destroyed) pageCount++;
            yield return null;
        }
    }
}
