// Stand-in for the app's web API on this machine: dedications — my gallery and a user's, adding a picture
// (multipart, Pro only, kept in memory) and editing one.
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace SelritroApi.Routes
{
    public static class GalleryRoutes
    {
        /// <summary>A user's photos, newest first.</summary>
        public static IEnumerable<GalleryPhoto> Photos(Store store, User user) =>
            store.Data.Gallery.Where(g => g.UserId == user.Id).OrderByDescending(g => g.Id);

        public static DateOnly Date(Store store, GalleryPhoto photo) => store.ParseDate(photo.Date) ?? store.Today;

        /// <summary>A photo as a gallery item (CollectionItem typeId 2, as MyDedicationsViewModel adds them).</summary>
        public static object Item(Store store, GalleryPhoto photo)
        {
            var comic = store.ComicById(photo.ComicId);
            var edition = comic == null ? null : store.EditionById(comic.SeriesId);
            return new
            {
                id = photo.Id,
                title = edition?.Title,
                subtitle = photo.Description,
                typeId = 2,
                issueNumber = comic == null ? null : Shapes.IssueNumber(comic.IssueNumber),
                image = photo.Photo,
                pegi = comic?.Pegi ?? edition?.Pegi ?? 0
            };
        }

        /// <summary>The author named in an upload: a catalogue author by name, else the name alone; empty: none.</summary>
        static void SetAuthor(Store store, GalleryPhoto photo, string? name)
        {
            name = name?.Trim();
            var author = string.IsNullOrEmpty(name) ? null : store.Data.Authors.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
            photo.AuthorId = author?.Id ?? 0;
            photo.AuthorName = author == null && !string.IsNullOrEmpty(name) ? name : null;
        }

        /// <summary>
        /// The parts of the app's multipart body by name. The app marks its picture part "attachment" (not
        /// "form-data"), which ASP.NET's form reader skips, so the body is read part by part here.
        /// </summary>
        static async Task<(Dictionary<string, string> Fields, byte[]? File)> ReadParts(HttpRequest request)
        {
            var fields = new Dictionary<string, string>();
            byte[]? file = null;
            if (!MediaTypeHeaderValue.TryParse(request.ContentType, out var type) || HeaderUtilities.RemoveQuotes(type.Boundary).Value is not { Length: > 0 } boundary)
            {
                return (fields, file);
            }
            var reader = new MultipartReader(boundary, request.Body);
            while (await reader.ReadNextSectionAsync() is { } section)
            {
                if (!ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var disposition))
                {
                    continue;
                }
                var name = HeaderUtilities.RemoveQuotes(disposition.Name).Value ?? "";
                using var buffer = new MemoryStream();
                await section.Body.CopyToAsync(buffer);
                if (name == "file")
                {
                    file = buffer.Length > 0 ? buffer.ToArray() : null;
                }
                else
                {
                    fields[name] = System.Text.Encoding.UTF8.GetString(buffer.ToArray());
                }
            }
            return (fields, file);
        }

        static string? Field(Dictionary<string, string> fields, string name) =>
            fields.TryGetValue(name, out var value) && !string.IsNullOrWhiteSpace(value) ? value.Trim() : null;

        public static void Map(RouteGroupBuilder authorized)
        {
            authorized.MapGet("/mycollection/gallery", (HttpContext http, Store store, int page) =>
            {
                lock (store.Sync)
                {
                    return Results.Json(Api.Page(Photos(store, http.Me()), page, g => Item(store, g)));
                }
            });

            authorized.MapGet("/user/dedications", (HttpContext http, Store store, int id, int page) =>
            {
                lock (store.Sync)
                {
                    var viewer = http.Me();
                    var user = store.UserById(id);
                    if (user == null)
                    {
                        return Api.NotFound($"User {id}");
                    }
                    return store.Visible(user, viewer)
                        ? Results.Json(Api.Page(Photos(store, user), page, g => Item(store, g)))
                        : Api.Error(StatusCodes.Status403Forbidden, "private_profile", "This profile is private.");
                }
            });

            // Multipart description, author, file → Dedication. Adding pictures is a Pro feature.
            authorized.MapPost("/gallery/add", async (HttpContext http, Store store, int? comicid) =>
            {
                var user = http.Me();
                var (fields, bytes) = await ReadParts(http.Request);
                lock (store.Sync)
                {
                    if (!user.IsUnlimited)
                    {
                        return Api.Error(StatusCodes.Status403Forbidden, "pro_required", "Adding pictures to the gallery is a Pro feature.");
                    }
                    if (bytes == null)
                    {
                        return Api.Error(StatusCodes.Status400BadRequest, "no_photo", "The picture is missing.");
                    }
                    if (comicid is int id && store.ComicById(id) == null)
                    {
                        return Api.NotFound($"Comic {id}");
                    }
                    var photo = new GalleryPhoto
                    {
                        Id = store.Data.Gallery.Select(g => g.Id).DefaultIfEmpty(0).Max() + 1,
                        UserId = user.Id,
                        ComicId = comicid ?? 0,
                        Description = Field(fields, "description"),
                        Date = Store.Day(store.Today),
                        Bytes = bytes
                    };
                    photo.Photo = $"/gallery/{photo.Id}.jpg";
                    SetAuthor(store, photo, Field(fields, "author"));
                    store.Data.Gallery.Add(photo);
                    return Results.Json(Shapes.Dedication(store, photo));
                }
            });

            // Multipart description and author (empty clears them) and an optional new file → Dedication.
            authorized.MapPost("/gallery/update", async (HttpContext http, Store store, int id) =>
            {
                var user = http.Me();
                var (fields, bytes) = await ReadParts(http.Request);
                lock (store.Sync)
                {
                    var photo = store.Data.Gallery.FirstOrDefault(g => g.Id == id);
                    if (photo == null)
                    {
                        return Api.NotFound($"Dedication {id}");
                    }
                    if (photo.UserId != user.Id)
                    {
                        return Api.Error(StatusCodes.Status403Forbidden, "not_owner", "Only its owner may change a dedication.");
                    }
                    photo.Description = Field(fields, "description");
                    SetAuthor(store, photo, Field(fields, "author"));
                    if (bytes != null)
                    {
                        photo.Bytes = bytes;
                    }
                    return Results.Json(Shapes.Dedication(store, photo));
                }
            });
        }
    }
}
