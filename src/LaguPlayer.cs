/*
 * Loads songs from GendingList.xml in streaming assets, creates one row per song and controls
 * which song the player holds. LoadData runs once from Start. Each row keeps its list index, and
 * SelectLagu highlights that row and passes its song to MusikPlayer.SetLagu. PlayNextLagu, called
 * by the player in loop-all mode, moves to the next song with wraparound and scrolls the list to
 * it. The static instance gives other components access to the manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Xml;

/// <summary>
/// Song data parsed from one XML child node: notasi holds the node text with whitespace removed,
/// and item is the song's list row.
/// </summary>
public class Lagu
{
    public string nama;
    public string notasi;
    public string namaLaras;
    public ItemMusik item;
}

public class LaguManager : MonoBehaviour
{
    public static LaguManager instance;
    public MusikPlayer player;
    public List<Lagu> listLagu;
    public ItemMusik prefabItem;
    public RectTransform rectContent;
    public ScrollRect scrollView;
    public Lagu currentLagu;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        prefabItem.gameObject.SetActive(false);
        scrollView.scrollSensitivity = 32;
        StartCoroutine(LoadData());
    }

    /// <summary>
    /// id indexes listLagu directly, so an id outside 0..Count-1 throws. Every row except the
    /// chosen one is unselected.
    /// </summary>
    public void SelectLagu(int id, bool autoPlay)
    {
        for (int i = 0; i < listLagu.Count; i++)
        {
            listLagu[i].item.SetSelected(i == id);
        }

        currentLagu = listLagu[id];
        player.SetLagu(currentLagu, autoPlay);
    }

    public void PlayNextLagu()
    {
        // index stays -1 when currentLagu is not in the list, including before any selection, and
        // that case ends in Stop. Setting index also ends the loop.
        int index = -1;

        for (int i = 0; i < listLagu.Count && index == -1; i++)
        {
            if (listLagu[i] == currentLagu)
            {
                index = i + 1;
                print(index + " == " + listLagu.Count);

                // With three songs and the last one playing, index becomes 3 and wraps to 0.
                if (index >= listLagu.Count) {
                    print("CURRENT LAGU: " + currentLagu.nama);
                    index = 0;
                }
                // A list of one song plays it again, as SetLagu ignores the song already selected.
                if (listLagu[index] == currentLagu) player.Play();
                else SelectLagu(listLagu[index].item.id, true);

                // for scroll list.
                AutoScrollList(index);
            }
        }

        if (index == -1)
        {
            player.Stop();
        }
    }

    private void AutoScrollList(int index)
    {
        float contentHeight = scrollView.content.rect.height;
        float viewHeight = scrollView.viewport.rect.height;
        float scrollLimit = contentHeight - viewHeight;

        // Rows are 190 units tall, matching UpdateContainerSize. For example, index 1 with content
        // 950 and viewport 570 gives 190/380 = 0.5, so the position becomes 0.5.
        float normalizedScroll = Mathf.Clamp01((index * 190) / scrollLimit);

        if (index == 0)
        {
            scrollView.verticalNormalizedPosition = 1;
        }
        else
        {
            scrollView.verticalNormalizedPosition = 1 - normalizedScroll;
        }
    }

    void UpdateContainerSize(int length)
    {
        Vector2 size = rectContent.sizeDelta;
        // Content height is 190 per song so the scroll range matches AutoScrollList. The position
        // is then reset to the top.
        size.y = length * 190;
        rectContent.sizeDelta = size;
        rectContent.localPosition = Vector2.zero;
        scrollView.verticalNormalizedPosition = 1;
    }

    string RemoveWhiteSpace(string str)
    {
        // Spaces, tabs, CR and LF are stripped, so CRLF files give the same notation.
        return str.Replace(" ", string.Empty).Replace("\t", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
    }

    IEnumerator LoadData()
    {
        string file = System.IO.Path.Combine(Application.streamingAssetsPath, "GendingList.xml");
        using UnityWebRequest www = UnityWebRequest.Get(file);
        yield return www.SendWebRequest();
        
        // Only connection errors are skipped; other failed results still go on to XML parsing.
        if (www.result != UnityWebRequest.Result.ConnectionError)
        {
            string xmlText = www.downloadHandler.text;
            XmlDocument document = new XmlDocument();
            // With no resolver, the XML loader fetches no external entities or DTDs.
            document.XmlResolver = null;
            document.LoadXml(xmlText);

            // Songs are read from the children of the document's first node, and each one needs
            // nama and namaLaras attributes.
            XmlNodeList list = document.FirstChild.ChildNodes;
            listLagu = new List<Lagu>();
            for (int i = 0; i < list.Count; i++)
            {
                XmlNode node = list[i];
                Lagu lagu = new Lagu();
                lagu.nama = node.Attributes.GetNamedItem("nama").Value;
                lagu.namaLaras = node.Attributes.GetNamedItem("namaLaras").Value;
                lagu.notasi = RemoveWhiteSpace(node.InnerText);

                lagu.item = Instantiate(prefabItem, rectContent);
                lagu.item.SetData(i, lagu, this);

                lagu.item.gameObject.SetActive(true);
                lagu.item.SetSelected(false);
                listLagu.Add(lagu);
            }

            yield return new WaitForSeconds(0.2f);
            UpdateContainerSize(listLagu.Count);
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ExitApplication();
        }
    }

    public void ExitApplication()
    {
        player.Stop();
        Application.Quit();
    }
}
