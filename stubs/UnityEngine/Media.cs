// Stand-in for the Unity engine (UnityEngine): textures with real PNG files, and WWW doing real HTTP
// through .NET's HttpClient (which honours the http_proxy setting).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum TextureFormat { RGB24, RGBA32 }

	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		/// <summary>
		/// The format and mipmap arguments are ignored: pixels are kept as Color whatever the
		/// format, and GetPixels makes any mip level on request, while Unity stores the chosen
		/// format and has only the levels the texture was made with.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		/// <summary>Nothing is drawn, so the screen reads back black.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height && destY + y < height; y++)
				for (int x = 0; x < (int)source.width && destX + x < width; x++)
					pixels[(destY + y) * width + destX + x] = new Color(0, 0, 0, 1);
		}

		/// <summary>
		/// Does nothing here; Unity's Apply uploads the changed pixels to the GPU.
		/// </summary>
		public void Apply() { }

		/// <summary>The pixels of a mip level: each level halves the size, averaging 2x2 blocks.</summary>
		public Color[] GetPixels(int miplevel)
		{
			Color[] level = pixels;
			int w = width, h = height;
			for (int m = 0; m < miplevel; m++) {
				int nw = Math.Max(1, w / 2), nh = Math.Max(1, h / 2);
				var next = new Color[nw * nh];
				for (int y = 0; y < nh; y++)
					for (int x = 0; x < nw; x++) {
						Color a = level[Math.Min(2 * y, h - 1) * w + Math.Min(2 * x, w - 1)], b = level[Math.Min(2 * y, h - 1) * w + Math.Min(2 * x + 1, w - 1)];
						Color c = level[Math.Min(2 * y + 1, h - 1) * w + Math.Min(2 * x, w - 1)], d = level[Math.Min(2 * y + 1, h - 1) * w + Math.Min(2 * x + 1, w - 1)];
						next[y * nw + x] = new Color((a.r + b.r + c.r + d.r) / 4, (a.g + b.g + c.g + d.g) / 4, (a.b + b.b + c.b + d.b) / 4, (a.a + b.a + c.a + d.a) / 4);
					}
				level = next; w = nw; h = nh;
			}
			return level;
		}

		public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));

		/// <summary>An 8-bit RGB PNG of the pixels, the bottom row last as in the engine.</summary>
		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
				for (int y = height - 1; y >= 0; y--) {
					z.WriteByte(0);
					for (int x = 0; x < width; x++) {
						Color c = pixels[y * width + x];
						z.WriteByte(Byte(c.r)); z.WriteByte(Byte(c.g)); z.WriteByte(Byte(c.b));
					}
				}
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			var header = new byte[13];
			BigEndian(header, 0, width);
			BigEndian(header, 4, height);
			header[8] = 8;
			header[9] = 2;
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		/// <summary>Takes a PNG's size; its pixels are not decoded.</summary>
		public bool LoadImage(byte[] data)
		{
			// Only PNG is accepted here; Unity's LoadImage also reads JPG data.
			if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
			height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
			pixels = new Color[width * height];
			return true;
		}

		static byte Byte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255);

		static void BigEndian(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			var b = new byte[data.Length + 12];
			BigEndian(b, 0, data.Length);
			for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
			data.CopyTo(b, 8);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < b.Length - 4; i++) {
				crc ^= b[i];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			BigEndian(b, b.Length - 4, (int)~crc);
			s.Write(b);
		}
	}

	public class WWWForm
	{
		internal readonly List<(string field, byte[] contents, string fileName)> files = new List<(string, byte[], string)>();
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) => files.Add((fieldName, contents, fileName));
	}

	/// <summary>A GET, or a POST of a form as multipart form data; error is set when it fails.</summary>
	public class WWW
	{
		readonly Task request;
		public string error;
		public byte[] bytes = new byte[0];

		public WWW(string url) : this(url, null) { }
		public WWW(string url, WWWForm form) { request = Send(url, form); }

		public string text => System.Text.Encoding.UTF8.GetString(bytes);

		public Texture2D texture
		{
			get { var t = new Texture2D(0, 0); t.LoadImage(bytes); return t; }
		}

		public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

		internal void Wait() => request.Wait();

		async Task Send(string url, WWWForm form)
		{
			try {
				using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
				HttpResponseMessage response;
				if (form == null) {
					response = await client.GetAsync(url);
				} else {
					var content = new MultipartFormDataContent();
					foreach (var f in form.files) content.Add(new ByteArrayContent(f.contents), f.field, f.fileName);
					response = await client.PostAsync(url, content);
				}
				bytes = await response.Content.ReadAsByteArrayAsync();
				if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
			} catch (Exception e) {
				error = e.Message;
			}
		}
	}
}
