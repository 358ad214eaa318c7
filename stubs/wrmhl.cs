// Replacement for the wrmhl serial library: lines over System.IO.Ports.SerialPort, read without a thread.
using System.Collections.Generic;
using System.IO.Ports;

public class wrmhl
{
    SerialPort port;
    int queueLength;
    string received = "";
    Queue<string> lines = new Queue<string>();

    public void set(string portName, int baudRate, int readTimeout, int queueLength)
    {
        port = new SerialPort(portName, baudRate) { ReadTimeout = readTimeout };
        this.queueLength = queueLength;
    }

    public void connect()
    {
        port.Open();
    }

    public void send(string text)
    {
        if (port?.IsOpen == true) port.Write(text + "\n");
    }

    // The oldest whole line received so far, without its line end, else null; lines past
    // queueLength are dropped.
    public string readQueue()
    {
        received += port.ReadExisting();
        int end;
        while ((end = received.IndexOf('\n')) >= 0)
        {
            if (lines.Count < queueLength) lines.Enqueue(received.Substring(0, end).TrimEnd('\r'));
            received = received.Substring(end + 1);
        }
        return lines.Count > 0 ? lines.Dequeue() : null;
    }

    public void close()
    {
        if (port?.IsOpen == true) port.Close();
    }
}
