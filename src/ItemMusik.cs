/*
 * One row of the song list: SetData stores its index and manager, Select hands that index to the
 * manager's SelectLagu, and SetSelected shows one of two buttons and the outline for the chosen
 * row.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ItemMusik : MonoBehaviour
{
    public int id;
    public TMP_Text textTitle;
    public TMP_Text textLaras;
    public GameObject buttonSetActive;
    public GameObject buttonSetPlay;
    public Image outlineImage;
    LaguManager manager;

    void Start()
    {
        outlineImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// index must be the song's position in listLagu, because SelectLagu indexes that list with it.
    /// </summary>
    public void SetData(int index, Lagu lagu, LaguManager mgr)
    {
        id = index;
        textTitle.text = lagu.nama;
        textLaras.text = lagu.namaLaras;
        manager = mgr;
    }

    public void SetSelected(bool selected)
    {
        buttonSetActive.SetActive(!selected);
        buttonSetPlay.SetActive(selected);
        outlineImage.gameObject.SetActive(selected);
    }

    public void Select()
    {
        manager.SelectLagu(id, true);
    }

    public void SetPlayOutline(bool selected)
    {
        outlineImage.gameObject.SetActive(selected);
    }
}
