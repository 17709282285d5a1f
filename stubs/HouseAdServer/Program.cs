// Stand-in for the house-ad server: answers the banner request, serves the banner image and the click link.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class HouseAdServer
{
	private static readonly byte[] banner = MakePng(64, 32);

	// The link a house-ad id's click gives, where it is not the landing page.
	public static readonly ConcurrentDictionary<string, string> links = new ConcurrentDictionary<string, string>();

	public static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 0;
		Console.WriteLine("House-ad server on 127.0.0.1:" + Start(port));
		Thread.Sleep(Timeout.Infinite);
	}

	// Starts listening on a background thread and returns the bound port (0 takes any free port).
	public static int Start(int port)
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Thread thread = new Thread(() => {
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				ThreadPool.QueueUserWorkItem(_ => Serve(client));
			}
		});
		thread.IsBackground = true;
		thread.Start();
		return ((IPEndPoint)listener.LocalEndpoint).Port;
	}

	private static void Serve(TcpClient client)
	{
		using (client)
		{
			try
			{
				NetworkStream stream = client.GetStream();
				StreamReader reader = new StreamReader(stream, Encoding.ASCII);
				string[] requestLine = (reader.ReadLine() ?? "").Split(' ');
				// Reads the rest of the head, up to the blank line.
				while (!string.IsNullOrEmpty(reader.ReadLine())) { }
				// Through a proxy the target is an absolute URI; direct requests carry only the path.
				Uri uri = new Uri(new Uri("http://ads.example/"), requestLine.Length > 1 ? requestLine[1] : "/");
				string path = uri.AbsolutePath;
				if (path.EndsWith("md.request.php"))
					Reply(stream, "200 OK", "text/plain", "ok-vg-http://ads.example/click?id=" + Uri.EscapeDataString(Query(uri, "s")) + "-vg-http://ads.example/banner.png");
				else if (path == "/banner.png")
					Reply(stream, "200 OK", "image/png", banner);
				else if (path == "/click" && Query(uri, "givelink") == "1")
				{
					string link;
					if (!links.TryGetValue(Query(uri, "id"), out link))
						link = "https://ads.example/landing?id=" + Uri.EscapeDataString(Query(uri, "id"));
					Reply(stream, "200 OK", "text/plain", link);
				}
				else
					Reply(stream, "404 Not Found", "text/plain", "not found");
			}
			catch (Exception)
			{
				// A client that goes away mid-request only ends its own connection.
			}
		}
	}

	private static string Query(Uri uri, string name)
	{
		foreach (string pair in uri.Query.TrimStart('?').Split('&'))
			if (pair.StartsWith(name + "="))
				return Uri.UnescapeDataString(pair.Substring(name.Length + 1).Replace('+', ' '));
		return "";
	}

	private static void Reply(Stream stream, string status, string type, string text)
	{
		Reply(stream, status, type, Encoding.UTF8.GetBytes(text));
	}

	private static void Reply(Stream stream, string status, string type, byte[] body)
	{
		byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
		stream.Write(head, 0, head.Length);
		stream.Write(body, 0, body.Length);
		stream.Flush();
	}

	// A blank white image: 8-bit RGB, each row led by filter byte 0.
	private static byte[] MakePng(int width, int height)
	{
		int rowLength = 1 + width * 3;
		byte[] raw = new byte[height * rowLength];
		for (int i = 0; i < raw.Length; i++)
			raw[i] = (byte)(i % rowLength == 0 ? 0 : 255);
		MemoryStream pixels = new MemoryStream();
		using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
			z.Write(raw, 0, raw.Length);

		MemoryStream png = new MemoryStream();
		png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
		byte[] header = new byte[13];
		BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(0), (uint)width);
		BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(4), (uint)height);
		header[8] = 8;
		header[9] = 2;
		WriteChunk(png, "IHDR", header);
		WriteChunk(png, "IDAT", pixels.ToArray());
		WriteChunk(png, "IEND", new byte[0]);
		return png.ToArray();
	}

	// Length, type, data, then the CRC-32 of type and data.
	private static void WriteChunk(Stream png, string type, byte[] data)
	{
		byte[] chunk = new byte[12 + data.Length];
		BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(0), (uint)data.Length);
		Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
		Array.Copy(data, 0, chunk, 8, data.Length);
		uint crc = 0xFFFFFFFF;
		for (int i = 4; i < 8 + data.Length; i++)
		{
			crc ^= chunk[i];
			for (int k = 0; k < 8; k++)
				crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
		}
		BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(8 + data.Length), crc ^ 0xFFFFFFFF);
		png.Write(chunk, 0, chunk.Length);
	}
}
