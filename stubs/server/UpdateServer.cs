// Stand-in for the game's update server, on ASP.NET Core: GET serves a file of its folder by the
// url's path (the query is ignored); POST stores the form field "data" as a new file in that folder
// and answers with the file's url. Its data is in www/.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public class UpdateServer
{
	private string m_folder;
	private string m_url;
	private WebApplication m_app;

	public UpdateServer(string folder)
	{
		m_folder = folder;
	}

	/// <summary>Listens on url, such as "http://127.0.0.1:18090".</summary>
	public void Start(string url)
	{
		m_url = url;
		WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
		builder.Logging.ClearProviders();
		builder.WebHost.UseUrls(url);
		m_app = builder.Build();
		m_app.Run(Serve);
		m_app.Start();
	}

	public void Stop()
	{
		m_app.StopAsync().Wait();
	}

	private async Task Serve(HttpContext context)
	{
		if (context.Request.Method == "POST")
		{
			IFormCollection form = await context.Request.ReadFormAsync();
			byte[] data;
			if (form.Files["data"] != null)
			{
				MemoryStream stream = new MemoryStream();
				await form.Files["data"].CopyToAsync(stream);
				data = stream.ToArray();
			}
			else
			{
				data = Encoding.UTF8.GetBytes(form["data"].ToString());
			}
			string name = Guid.NewGuid().ToString("N");
			await File.WriteAllBytesAsync(Path.Combine(m_folder, name), data);
			await context.Response.WriteAsync(m_url + "/" + name);
			return;
		}
		string path = Path.Combine(m_folder, context.Request.Path.Value.TrimStart('/'));
		if (!File.Exists(path))
		{
			context.Response.StatusCode = 404;
			return;
		}
		await context.Response.Body.WriteAsync(await File.ReadAllBytesAsync(path));
	}
}
