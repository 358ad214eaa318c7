/*
 * Holds the current song and play state, and turns user actions and device messages into text
 * commands sent through the serial link component. SetLagu sends the song's notation with the
 * current interval. Play and Stop send play and stop and toggle the row outline, and ToggleSpeed
 * resends the interval. When the device reports finish, AfterFinish either replays the song or
 * asks LaguManager for the next one, depending on loopMode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MusikPlayer : MonoBehaviour
{
    public enum State
    {
        stop,
        play,
    }

    public enum LoopMode
    {
        loop_one,
        loop_all,
    }
    
    public enum SpeedMode
    {
        slow,
        normal,
        fast,
    }

    public LaguManager manager;
    public Lagu currentLagu;
    public TopMenu topMenu;
    public Button buttonLoop, buttonSpeed;
    public State state;
    public LoopMode loopMode;
    public SpeedMode speedMode;
    public Arduino arduino;

    /// <summary>
    /// Shared interval sent with song data and speed changes; the config loader can overwrite it
    /// along with the three presets.
    /// </summary>
    public static int interval = 750;

    public static int slowInterval = 1500;
    public static int normalInterval = 750;
    public static int fastInterval = 375;

    public void Play()
    {
        if (currentLagu == null) return;
        state = State.play;
        currentLagu.item.SetPlayOutline(true);
        arduino.SendData("play");
    }

    public void Stop()
    {
        // Stop acts only while playing, so a second call sends nothing.
        if (state == State.play)
        {
            state = State.stop;
            currentLagu.item.SetPlayOutline(false);
            arduino.SendData("stop");
        }
    }

    public void TogglePlay()
    {
        if (state == State.play) Stop();
        else Play();
    }

    public void ToggleLoop()
    {
        // Cycles from loop_one to loop_all and back to loop_one.
        int val = (int)loopMode + 1;
        if (val > (int)LoopMode.loop_all) val = (int)LoopMode.loop_one;
        loopMode = (LoopMode)val;

        if (loopMode == LoopMode.loop_one)
        {
            topMenu.SwitchIcon("loop_one");
        }
        if (loopMode == LoopMode.loop_all)
        {
            topMenu.SwitchIcon("loop_all");
        }
    }

    public void ToggleSpeed()
    {
        // Cycles slow, normal, fast, then slow again. For example, from fast, val 3 exceeds 2 and
        // wraps to 0.
        int val = (int)speedMode + 1;
        if (val > (int)SpeedMode.fast) val = (int)SpeedMode.slow;
        speedMode = (SpeedMode)val;

        if (speedMode == SpeedMode.slow)
        {
            interval = slowInterval;
            topMenu.SwitchSpeed("slow");
        }
        if (speedMode == SpeedMode.normal)
        {
            interval = normalInterval;
            topMenu.SwitchSpeed("normal");
        }
        if (speedMode == SpeedMode.fast)
        {
            interval = fastInterval;
            topMenu.SwitchSpeed("fast");
        }

        arduino.SendData("spee:" + interval);
    }

    public void OnDestroy()
    {
        arduino.SendData("stop");
    }

    public void SetLagu(Lagu lagu, bool autoPlay)
    {
        // Choosing the song that is already current sends no data and starts no playback.
        if (lagu != null && lagu != currentLagu)
        {
            currentLagu = lagu;
            arduino.SendData("data:" + interval + ":" + currentLagu.notasi);

            if (autoPlay)
            {
                StartCoroutine(DelayPlay());
            }
        }
    }

    IEnumerator DelayPlay()
    {
        yield return new WaitForSeconds(.75f);
        Play();
    }

    public void OnSerial(string data)
    {
        // A message is read as the prefix before its first colon. Only finish triggers an action,
        // and standby is not logged.
        string format = data.Split(':')[0];

        if (data != "standby")
        {
            print("recieve: " + data);
        }

        if (format == "finish")
        {
            StartCoroutine(AfterFinish());
        }
    }

    IEnumerator AfterFinish()
    {
        Stop();
        yield return null;

        if (loopMode == LoopMode.loop_one)
        {
            yield return new WaitForSeconds(.5f);
            Play();
        }

        if (loopMode == LoopMode.loop_all)
        {
            yield return new WaitForSeconds(.5f);
            manager.PlayNextLagu();
        }
    }
}
