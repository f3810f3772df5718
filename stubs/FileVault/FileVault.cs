/*
 * Stand-in for the file vault server that the app uploads history files to. It listens on
 * 127.0.0.1 (default http://127.0.0.1:5080, or --urls), stores the parts of each multipart upload
 * under a new id in its folder (FILEVAULT_DATA, default a temporary folder), answers a
 * FileVaultResult whose DownloadLink serves the part named "file" back, and serves stored files.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace FileVault
{
    public static class FileVaultServer
    {
        public static WebApplication Build(string[] args, string folder)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (builder.Configuration["urls"] == null)
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            }
            var app = builder.Build();
            Directory.CreateDirectory(folder);

            app.MapPost("/AdvFileVault/api/Uploads/", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var file = form.Files.GetFile("file");
                if (file == null)
                {
                    return Results.Json(new MIVOTO.FileVaultResult.FileVaultResult(false, "No file part.", null));
                }
                var id = Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(Path.Combine(folder, id));
                foreach (var part in form.Files)
                {
                    using (var stream = File.Create(Path.Combine(folder, id, Path.GetFileName(part.FileName))))
                    {
                        await part.CopyToAsync(stream);
                    }
                }
                var link = $"{request.Scheme}://{request.Host}/AdvFileVault/api/Downloads/{id}/{Uri.EscapeDataString(Path.GetFileName(file.FileName))}";
                return Results.Json(new MIVOTO.FileVaultResult.FileVaultResult(true, null, link));
            });

            app.MapGet("/AdvFileVault/api/Downloads/{id}/{name}", (string id, string name) =>
            {
                var path = Path.Combine(folder, Path.GetFileName(id), Path.GetFileName(name));
                return File.Exists(path) ? Results.File(path, "application/octet-stream", name) : Results.NotFound();
            });

            return app;
        }

        public static void Main(string[] args)
        {
            var folder = Environment.GetEnvironmentVariable("FILEVAULT_DATA") ?? Path.Combine(Path.GetTempPath(), "filevault");
            Build(args, folder).Run();
        }
    }
}
