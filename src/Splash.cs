/*
 * Shows a splash sequence and then loads the scene whose build index is in sceen. The first logo
 * appears with its shadow image for two seconds, then comes a one-second gap, the second logo for
 * two seconds, another second, and finally the scene switch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Splash : MonoBehaviour
{
    [System.Serializable]
    public class LogoImage
    {
        public Sprite dravano;
        public Sprite robot;
    }

    public int sceen;
    public Image logo, bayang;
    public LogoImage logoImage;

    void Start()
    {
        // The logo stays hidden until the coroutine sets its first sprite.
        logo.gameObject.SetActive(false);
        StartCoroutine(Wait());
    }

    IEnumerator Wait()
    {
        logo.sprite = logoImage.dravano;
        bayang.gameObject.SetActive(true);
        logo.gameObject.SetActive(true);
        yield return new WaitForSeconds(2f);
        bayang.gameObject.SetActive(false);
        logo.gameObject.SetActive(false);
        
        yield return new WaitForSeconds(1f);
        logo.sprite = logoImage.robot;
        logo.gameObject.SetActive(true);
        yield return new WaitForSeconds(2f);
        logo.gameObject.SetActive(false);
        yield return new WaitForSeconds(1f);
        
        SceneManager.LoadScene(sceen);
    }
}
