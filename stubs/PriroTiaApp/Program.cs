// Stand-in for the PriroTia app: listens where the plugin connects, takes one game at a time, sends
// each request line typed on standard input to the game and prints every message in both ways.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

// The plugin's NetworkClient.PORT; the app can't reference the plugin, whose assembly has its name.
const int PORT = 43384;

TcpListener listener = new TcpListener(IPAddress.Loopback, PORT);
listener.Start();
Console.WriteLine($"PriroTia app stand-in listening on 127.0.0.1:{PORT}");
StreamWriter game = null;
object gameLock = new object();

new Thread(() =>
{
    while (true)
    {
        TcpClient client;
        try
        {
            client = listener.AcceptTcpClient();
        }
        catch (SocketException)
        {
            return;
        }

        Console.WriteLine("game connected");
        NetworkStream stream = client.GetStream();
        lock (gameLock)
        {
            game = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
        }

        try
        {
            StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                Console.WriteLine($"<- {line}");
            }
        }
        catch (IOException)
        {
        }

        lock (gameLock)
        {
            game = null;
        }

        client.Dispose();
        Console.WriteLine("game disconnected");
    }
}) { IsBackground = true }.Start();

string typed;
while ((typed = Console.ReadLine()) != null && typed.Trim() != "quit")
{
    if (typed.Trim().Length == 0)
    {
        continue;
    }

    lock (gameLock)
    {
        if (game == null)
        {
            Console.WriteLine("no game connected");
            continue;
        }

        game.WriteLine(typed.Trim());
    }

    Console.WriteLine($"-> {typed.Trim()}");
}

listener.Stop();
