// Stand-in for the city-share server: a small HTTP server on 127.0.0.1 that keeps in memory what
// post.php receives and serves list.php?type=new (newest first), get.php?utcDateTimeStr=... (the
// city's data) and png/NAME.png (its image). Anything else is 404. The port is its argument.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class CityShareServer
{
	class City
	{
		public string utcDateTimeStr, title;
		public long trackLength, objectNumber;
		public double cameraSize;
		public byte[] image, data;
	}

	public static void Main(string[] args) => Start(args.Length > 0 ? int.Parse(args[0]) : 8765).WaitForShutdown();

	public static WebApplication Start(int port)
	{
		var cities = new List<City>();
		WebApplicationBuilder builder = WebApplication.CreateBuilder();
		builder.Logging.ClearProviders();
		WebApplication app = builder.Build();
		app.Urls.Add("http://127.0.0.1:" + port);

		app.MapPost("/post.php", async (HttpRequest req) => {
			IFormCollection form = await req.ReadFormAsync();
			var city = new City {
				utcDateTimeStr = req.Query["utcDateTimeStr"], title = req.Query["title"],
				trackLength = long.Parse(req.Query["trackLength"]), objectNumber = long.Parse(req.Query["objectNumber"]),
				cameraSize = double.Parse(req.Query["cameraSize"], System.Globalization.CultureInfo.InvariantCulture),
				image = await Bytes(form.Files["image"]), data = await Bytes(form.Files["data"]),
			};
			lock (cities) cities.Add(city);
			return Results.Text("OK");
		});
		app.MapGet("/list.php", (HttpRequest req) => {
			lock (cities)
				return Results.Json(cities.OrderByDescending(c => c.utcDateTimeStr, System.StringComparer.Ordinal).Select(c => new {
					c.utcDateTimeStr, c.title, c.trackLength, c.objectNumber, c.cameraSize,
				}).ToList());
		});
		app.MapGet("/get.php", (string utcDateTimeStr) => Serve(cities, utcDateTimeStr, c => c.data, "application/octet-stream"));
		app.MapGet("/png/{name}.png", (string name) => Serve(cities, name, c => c.image, "image/png"));
		app.Start();
		return app;
	}

	static IResult Serve(List<City> cities, string name, System.Func<City, byte[]> part, string type)
	{
		lock (cities) {
			City city = cities.FirstOrDefault(c => c.utcDateTimeStr == name);
			return city == null || part(city) == null ? Results.NotFound() : Results.Bytes(part(city), type);
		}
	}

	static async Task<byte[]> Bytes(IFormFile file)
	{
		if (file == null) return null;
		var ms = new MemoryStream();
		await file.CopyToAsync(ms);
		return ms.ToArray();
	}
}
