// Stands in for the content server the app reads: a static file server on 127.0.0.1 over data/
// (manifest.json, the book files under bibles/, stories.json, artwork.json with its images, and
// the study files under notes/, crossref/ and bibles/hbo_sr|grc_sr/), answering GET and HEAD with
// ETag and Last-Modified. Start: dotnet run --project stubs/ContentServer [--urls http://127.0.0.1:PORT]
using Microsoft.Extensions.FileProviders;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:5071");
}

var app = builder.Build();
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(AppContext.BaseDirectory, "data")),
    // Artwork and story pictures are loaded with crossorigin="anonymous" from the app's own origin.
    OnPrepareResponse = context => context.Context.Response.Headers.AccessControlAllowOrigin = "*"
});
app.Run();
