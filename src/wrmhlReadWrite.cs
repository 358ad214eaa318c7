/*
 * Links the app to a serial device through wrmhl objects. Arduino reads the port settings and the
 * three speed intervals from config.xml and connects. After that, each frame it polls the read
 * queue and forwards messages to MusikPlayer.OnSerial. SendData writes commands only once that
 * setup has finished. InitPort, wrmhlRead and wrmhlWrite form a second arrangement: InitPort reads
 * a port attribute from the same file and passes it to a separate reader and writer, each with its
 * own wrmhl object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Xml;

public class Arduino: MonoBehaviour
{
    public static Arduino instance;
    private wrmhl myDevice = new wrmhl();
    private float inch;
    private int baudRate = 9600;     // Baudrate
    private int ReadTimeout = 10000;    // Timeout
    private int QueueLenght = 1;

    /// <summary>
    /// ready becomes true only after config.xml parses and the port is set up. Until then Update
    /// and SendData do nothing, so commands sent earlier are dropped.
    /// </summary>
    private bool ready;
    private string data;

    void Awake() {
        instance = this;
    }

    void Start()
    {
        StartCoroutine(GetConfig());
    }

    IEnumerator GetConfig()
    {
        string file = System.IO.Path.Combine(Application.streamingAssetsPath, "config.xml");
        using UnityWebRequest www = UnityWebRequest.Get(file);
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.ConnectionError)
        {
            string xmlText = www.downloadHandler.text;
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(xmlText);

            // Settings come from the first child of the document's first node. A missing attribute
            // or a non-numeric value throws, which ends the coroutine with ready still false.
            XmlNode first = document.FirstChild.ChildNodes[0];
            baudRate = int.Parse(first.Attributes.GetNamedItem("baudRate").Value);
            ReadTimeout = int.Parse(first.Attributes.GetNamedItem("ReadTimeout").Value);
            QueueLenght = int.Parse(first.Attributes.GetNamedItem("QueueLenght").Value);

            myDevice.set(first.Attributes.GetNamedItem("com").Value, baudRate, ReadTimeout, QueueLenght);
            myDevice.connect();

            // interval and normalInterval both take the normalInterval attribute, so data sent
            // after this uses the configured normal speed.
            MusikPlayer.fastInterval = int.Parse(first.Attributes.GetNamedItem("fastInterval").Value);
            MusikPlayer.interval = int.Parse(first.Attributes.GetNamedItem("normalInterval").Value);
            MusikPlayer.normalInterval = int.Parse(first.Attributes.GetNamedItem("normalInterval").Value);
            MusikPlayer.slowInterval = int.Parse(first.Attributes.GetNamedItem("slowInterval").Value);

            ready = true;
        }
    }

    void Update()
    {
        if (ready)
        {
            data = myDevice.readQueue();

            // Only messages longer than two characters reach the player, through the LaguManager
            // instance set in its Awake.
            if (!string.IsNullOrEmpty(data) && data.Length > 2)
            {
                LaguManager.instance.player.OnSerial(data);
            }
        }
    }

    void OnApplicationQuit()
    {
        // The device is closed only if setup completed, and ready is cleared so a later call does
        // nothing.
        if (ready)
        {
            myDevice.close();
            ready = false;
        }
    }

    public void SendData(string str)
    {
        if (ready)
        {
            print("send: " + str);
            myDevice.send(str);
        }
    }
}


public class InitPort : MonoBehaviour
{
    public wrmhlRead read;
    public wrmhlWrite write;
    public string[] availablePorts;

    /// <summary>
    /// The config read runs as a coroutine while the port list prints immediately, so the names
    /// print before the loaded port is applied.
    /// </summary>
    void Start()
    {
        StartCoroutine(GetConfig());
        GetPorts();
    }

    IEnumerator GetConfig()
    {
        string file = System.IO.Path.Combine(Application.streamingAssetsPath, "config.xml");
        using UnityWebRequest www = UnityWebRequest.Get(file);
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.ConnectionError)
        {
            string xmlText = www.downloadHandler.text;
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(xmlText);

            XmlNode first = document.FirstChild.ChildNodes[0];
            // The same port goes to both the reader and the writer, and each opens its own
            // connection to it.
            string port = first.Attributes.GetNamedItem("port").Value;
            read.SetPort(port);
            write.SetPort(port);
            print("port: " + port);
            
        }
    }

    public void GetPorts()
    {
        availablePorts = System.IO.Ports.SerialPort.GetPortNames();

        foreach (string port in availablePorts)
        {
            print("Port : " + port);
        }
    }

    void Update()
    {
    }
}


public class wrmhlRead : MonoBehaviour
{
    public MusikPlayer player;

    private wrmhl myDevice = new wrmhl();
    [Tooltip("SerialPort of your device.")]
    public string portName = "COM8";
    [Tooltip("Baudrate")]
    public int baudRate = 250000;    // Baudrate
    [Tooltip("Timeout")]
    public int ReadTimeout = 20;    // Timeout
    [Tooltip("QueueLenght")]
    public int QueueLenght = 1;

    private bool ready;
    private string data;
    void Start()
    {
        
    }

    public void SetPort(string port)
    {
        portName = port;
        print("port: " + portName);

        // The inspector baud rate is replaced by 9600 here, while wrmhlWrite keeps its own field
        // value.
        baudRate = 9600;
        myDevice.set(portName, baudRate, ReadTimeout, QueueLenght);

        myDevice.connect();
        ready = true;
    }

    void Update()
    {
        if (ready)
        {
            data = myDevice.readQueue();
            print("data: " + data);

            // Unlike Arduino.Update, every read is printed, including empty ones, before messages
            // longer than two characters go to the player.
            if (data != null && data.Length > 2)
            {
                player.OnSerial(data);
            }
        }
    }


    void OnApplicationQuit()
    {
        myDevice.close();
    }
}

public class wrmhlWrite : MonoBehaviour
{
    private wrmhl myDevice = new wrmhl();
    [Tooltip("SerialPort of your device.")]
    public string portName = "COM8";
    [Tooltip("Baudrate")]
    public int baudRate = 250000;    // Baudrate
    [Tooltip("Timeout")]
    public int ReadTimeout = 20;    // Timeout
    [Tooltip("Something you want to send.")]
    public string dataToSend = "Hello World!";
    [Tooltip("QueueLenght")]
    public int QueueLenght = 1;

    private bool ready;
    void Start()
    {
        
    }

    public void SetPort(string port)
    {
        portName = port;
        myDevice.set(portName, baudRate, ReadTimeout, QueueLenght);

        myDevice.connect();
        ready = true;
    }

    void Update()
    {
        if (ready)
        {
            
        }
    }

    /// <summary>
    /// Data is sent only after SetPort has run.
    /// </summary>
    public void SendData(string data)
    {
        if (ready)
        {
            myDevice.send(data);
        }
    }

    void OnApplicationQuit()
    {
        myDevice.close();
    }
}
